using System;
using System.IO;

namespace Syvidex.IO
{
    using Ports;

    public class DataPacketConnection : Connection
    {
        public DataPacketConnection(Stream stream)
            : base(stream)
        {
        }

        public DataPacket ReadPacket()
        {
            byte[] buf = this.ReadBuffer(2);

            DataPacketFlags flags = (DataPacketFlags)buf[1];
            DataPacket packet = new DataPacket();
            packet.Type = (DataPacketType)buf[0];
            uint datalength;

            if (((flags & DataPacketFlags.ShortData) > 0))
            {
                datalength = this.ReadUInt16();
            }

            if (((flags & DataPacketFlags.LongData) > 0))
            {
                datalength = this.ReadUInt16();
            }

            return packet;
        }

        public void WritePacket(DataPacket data)
        {
            this.Write(data.ToArray());
        }

        public DataPacket SendCommand(DataPacket request)
        {
            this.WritePacket(request);
            return this.ReadPacket();
        }
    }
}
