/*
 * Shared IO types: flag bits for what a data packet carries, packet types whose values are the
 * characters '*', '+' and '-', an empty event-args class for the encryption filter, and delegate
 * signatures for carrier-detect and XModem events.
 */
using System;

namespace Syvidex.IO
{
    [Flags]
	public enum DataPacketFlags : byte
	{
		None=0,
		
		HasParameters=1,

		HasData=2
	}
	
	public enum DataPacketType : byte
	{
		None=0,
		
		Request=(byte)'*',
		
		PositiveReply=(byte)'+',
		
		NegativeReply=(byte)'-',
	}

	public delegate void CarrierDetectSignalEventHandler(object sender);

	public delegate void EncryptionFilterHandler(object sender, EncryptionFilterEventArgs e);

	public class EncryptionFilterEventArgs : EventArgs
	{
	}

    public delegate void XModemErrorEventHandler(object sender, XModemErrorEventArgs e);
	
	public delegate void XModemPacketEventHandler(object sender, XModemPacketEventArgs e);
}
