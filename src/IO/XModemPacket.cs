/*
 * Builds or validates a 132-byte XModem block made of SOH, packet number, its complement, 128 data
 * bytes and an 8-bit additive checksum. A new packet starts as number 0 with SUB-filled data. A
 * received packet is copied in and checked for a matching complement and checksum, and throws if
 * either fails. GetBytes recomputes the checksum over the data bytes before returning the buffer,
 * so call it after the last SetData or PacketNumber change.
 */
using System;
using System.Collections.Generic;

namespace Syvidex.IO
{
	public class XModemPacket
	{
		private const int maxdatasize = 128;
		private const int packetsize = 132;
		private const byte SOH = 0x01;
		private const byte SUB = 0x1A;
		
		private byte[] packet;
		
		private byte[] filler;
		
		private int datasize;
		
		
		public XModemPacket(byte[] packet)
		{
			// create filler
			filler = new byte[maxdatasize];
			// SUB bytes pad the unused tail of the data area.
			for (int i = 0; i < filler.Length; i++) filler[i] = SUB;
			
			// create packet
			this.packet = new byte[packetsize];
			if (packet == null)
			{
				// create new packet
				this.packet[0] = SOH;
				this.packet[1] = 0x00;
				this.packet[2] = 0xFF;
				
				this.packet[131] = 0x00;
				
				ClearData();
			}
			else
			{
				// copy packet
				packet.CopyTo(this.packet, 0);
				// A received block carries no payload length, so all 128 data bytes count as data.
				this.datasize = maxdatasize;
				// check syntax
				if (packet[2] != (byte)(0xFF - packet[1])) throw new Exception("Invalid packet number.");
				byte chksum = 0;
				for (int i = 3; i < 131; i++)
				{
					// Byte addition wraps modulo 256, which matches the one-byte checksum field.
					chksum += this.packet[i];
				}
				if (chksum != this.packet[131]) throw new Exception("Invalid checksum.");
			}
		}

		public XModemPacket()
			:this(null)
		{
		}
		
		public void ClearData()
		{
			// copy filler to packet
			Array.Copy(filler, 0, packet, 3, maxdatasize);
			datasize = 0;
		}
		
		public void SetData(byte[] data, int datasize)
		{
			// Accepts 1 to 128 bytes; 0 is rejected.
			if (datasize > maxdatasize || datasize < 1) throw new Exception("Buffer Size out of range.");
			// Clearing first leaves every byte past the new data as SUB.
			ClearData();
			this.datasize = datasize;
			Array.Copy(data, 0, packet, 3, datasize);
		}
		
		public byte[] GetData(bool usepadding)
		{
			byte[] data;
			// A padded result has zero bytes past datasize, not SUB bytes.
			if (datasize < maxdatasize && usepadding)
				data = new byte[maxdatasize];
			else
				data = new byte[datasize];
			Array.Copy(packet, 3, data, 0, datasize);
			return data;
		}
		
		public byte PacketNumber
		{
			get
			{
				return packet[1];
			}
			set
			{
				packet[1] = value;
				// Keeps the complement byte consistent, so setting 3 also writes 0xFC.
				packet[2] = (byte)(0xFF - packet[1]);
			}
		}
		
		public byte[] GetBytes()
		{
			packet[131] = 0x00;
			for (int i = 3; i < 131; i++)
			{
				packet[131] += packet[i];
			}
			// The internal array itself is returned, so later changes to this packet show up in
			// it.
			return packet;
		}
	}
}
