namespace Syvidex.IO
{
}
