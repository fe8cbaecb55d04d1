/*
 * Byte-sized functionality flags for printers and mobile devices; None is zero.
 */
namespace Syvidex.Licensing
{
	public enum PrinterFunctionalityFlag : byte
	{
		None,
		
		IndustryCardSupport
	}
	
	public enum MobileDeviceFunctionalityFlag : byte
	{
		None
	}
}
