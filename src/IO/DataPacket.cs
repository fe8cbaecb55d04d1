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
		None=default(byte),
		
		Request=(byte)'*',
		
		PositiveReply=(byte)'+',
		
		NegativeReply=(byte)'-',
	}
}
