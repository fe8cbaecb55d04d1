namespace Syvidex.Data
{
}
