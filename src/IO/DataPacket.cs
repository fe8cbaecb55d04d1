/*
 * Serializes a packet as one type byte and one flags byte. When HasParameters is set, a uint32
 * byte length follows, then the parameters as UTF-16 text with items joined by "|". When HasData
 * is set, a uint32 length and the raw bytes follow. Flags is never stored but worked out from the
 * contents, so a packet with no parameters and empty Data is just two bytes. ReadFromStream
 * reverses WriteToStream field for field.
 */
using System;
using System.Text;
using System.IO;

namespace Syvidex.IO
{
	public class DataPacket
	{
		protected const string ITEMSEP = "|";

		public DataPacket()
		{
			this.Type = DataPacketType.None;
			this.Parameters = new VariableCollection();
			this.Data = new byte[0];
		}
		public DataPacket(DataPacketType type)
			: this()
		{
			this.Type = type;
		}
		public override string ToString()
		{
			return this.Type + " (" + this.Flags + ")";
		}
		public byte[] ToArray()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				this.WriteToStream(ms);
				return ms.ToArray();
			}
		}
		public static DataPacket FromArray(byte[] array)
		{
			using (MemoryStream ms = new MemoryStream(array))
			{
				return DataPacket.ReadFromStream(ms);
			}
		}
		public static DataPacket ReadFromStream(Stream stream)
		{
			// The reader is never disposed, so the caller's stream stays open.
			BinaryReader br = new BinaryReader(stream);
			DataPacket result = new DataPacket();
			result.Type = (DataPacketType)br.ReadByte();
			DataPacketFlags flags = (DataPacketFlags)br.ReadByte();
			uint len;
			if ((flags & DataPacketFlags.HasParameters) > 0)
			{
				len = br.ReadUInt32();
				byte[] parampacket = br.ReadBytes((int)len);
				// Each "|" becomes "\r", so VariableCollection.Parse sees one item per line.
				result.Parameters = VariableCollection.Parse(
					System.Text.Encoding.Unicode.GetString(parampacket, 0, parampacket.Length)
					.Replace(ITEMSEP, "\r"));
			}
			if ((flags & DataPacketFlags.HasData) > 0)
			{
				len = br.ReadUInt32();
				result.Data = br.ReadBytes((int)len);
			}
			return result;
		}
		public void WriteToStream(Stream stream)
		{
			// BinaryWriter writes the lengths little-endian and is left undisposed, so the stream
			// stays open.
			BinaryWriter bw = new BinaryWriter(stream);
			bw.Write((byte)this.Type);
			bw.Write((byte)this.Flags);

			if ((this.Flags & DataPacketFlags.HasParameters) > 0)
			{
				byte[] parampacket = System.Text.Encoding.Unicode.GetBytes(this.Parameters.ToString(ITEMSEP));
				bw.Write((uint)parampacket.Length);
				bw.Write(parampacket);
			}
			if ((this.Flags & DataPacketFlags.HasData) > 0)
			{
				bw.Write((uint)this.Data.Length);
				bw.Write(this.Data);
			}
			bw.Flush();
		}
		public DataPacketFlags Flags
		{
			get
			{
				DataPacketFlags result = DataPacketFlags.None;
				if (this.Parameters.Count > 0)
					result |= DataPacketFlags.HasParameters;
				if (this.Data != null && this.Data.Length > 0)
					result |= DataPacketFlags.HasData;
				return result;
			}
		}
		public DataPacketType Type { get; set; }
		public VariableCollection Parameters { get; private set; }
		public byte[] Data { get; set; }
	}
}
