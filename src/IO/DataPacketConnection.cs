/*
 * Exchanges DataPacket messages over a Connection: WritePacket sends a packet's ToArray bytes,
 * ReadPacket parses the next packet from the stream, and SendCommand does one of each, in that
 * order.
 */
using System;
using System.IO;

namespace Syvidex.IO
{
    public class DataPacketConnection : Connection
    {
        public DataPacketConnection(Stream stream)
            : base(stream)
        {
        }

        public DataPacket ReadPacket()
        {
            return DataPacket.ReadFromStream(this.Stream);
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
