namespace Syvidex.IO
{
	public delegate void CarrierDetectSignalEventHandler(object sender);
}
