/*
 * Holds a packet type and flags as a two-byte header: GetBytes writes type then flags, and
 * SetHeader reads them back in that order, rejecting any array that is not exactly HeaderLength
 * long. Data is stored separately and is not part of GetBytes.
 */
using System;
using System.Net.Sockets;

namespace Syvidex.Net
{
	[Obsolete("Use Syvidex.IO.DataPacket instead.")]
	public class NetworkPacket
	{
		private byte[] data;
		
		private NetworkPacketType packettype=NetworkPacketType.None;
		
		private NetworkPacketFlags packetflags=NetworkPacketFlags.None;
		
		public NetworkPacketType Type
		{
			get { return packettype; }
			set { packettype=value; }
		}
		
		public NetworkPacketFlags Flags
		{
			get { return packetflags; }
			set { packetflags=value; }
		}
		
		public static int HeaderLength
		{
			get { return 2; }
		}
		
		public byte[] Data
		{
			get { return data; }
			set { data=value; }
		} 
		
		public int DataLength
		{
			get
			{
				// A null Data counts as length 0.
				if(data!=null)
					return data.Length;
				else
					return 0;
			}
		}
		
		public NetworkPacket()
		{
		}
		
		public byte[] GetBytes()
		{
			return new byte[] { (byte)packettype, (byte)packetflags };
		}
		
		public void SetHeader(byte[] header)
		{
			if(header.Length!=HeaderLength)
				throw new Exception("Invalid header length");
			
			packettype=(NetworkPacketType)header[0];
			packetflags=(NetworkPacketFlags)header[1];
		}
	}
}
