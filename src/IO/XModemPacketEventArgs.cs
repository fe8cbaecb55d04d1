/*
 * Event data that hands one XModemPacket, fixed at construction, to subscribers.
 */
using System;

namespace Syvidex.IO
{
	public class XModemPacketEventArgs : EventArgs
	{
		private XModemPacket packet;
		
		public XModemPacketEventArgs(XModemPacket packet)
		{
			this.packet = packet;
		}
		
		public XModemPacket Packet
		{
			get
			{
				return packet;
			}
		}
	}
}
