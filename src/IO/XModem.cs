/*
 * Transfers a file over a stream with the XModem protocol, in 128-byte blocks acknowledged one at
 * a time. XModem holds the stream, the read timeout and the retry limit and offers byte helpers;
 * XModemWriter sends a file and XModemReader receives one. The receiver opens with NAK, and the
 * sender answers with block 1, moves on at each ACK, resends on NAK and sends EOT after the last
 * block. CAN from the peer aborts either side, and both sides throw once their failure count
 * reaches OperationRetryCount.
 */
using System;
using System.IO;

namespace Syvidex.IO
{
    public class XModem
    {
        private Stream stream;
        private int operationretrycount;

        public XModem(Stream stream)
        {
            this.stream = stream;
            // With a 10000 ms read timeout, each wait for a byte lasts at most 10 seconds before
            // it fails and is counted as an error.
            this.stream.ReadTimeout = 10000;
            this.operationretrycount = 10;
        }

        protected byte[] ReadBuffer(int len)
        {
            byte[] buf = new byte[len];

            int offset = 0;
            while (offset < len)
            {
                int count = stream.Read(buf, offset, len - offset);
                // Returning 0 means the stream ended, so a packet cut short raises IOException
                // instead of leaving zeros in the buffer.
                if (count == 0)
                    throw new IOException("The connection was closed by the remote host.");
                offset += count;
            }

            return buf;
        }

        protected byte ReadByte()
        {
            // At end of stream ReadByte returns -1, which the cast turns into the byte 0xFF.
            return (byte)stream.ReadByte();
        }

        protected void Write(byte[] value)
        {
            // Write failures are swallowed, so a lost write shows up only as a missing reply on
            // the next read.
            try
            {
                stream.Write(value, 0, value.Length);
            }
            catch { }
        }

        protected void Write(byte value)
        {
            try
            {
                stream.WriteByte(value);
            }
            catch { }
        }

        protected void Write(ControlChar value)
        {
            this.Write((byte)value);
        }

        protected void Purge()
        {
            // Discards one pending byte, waiting at most the read timeout; a timeout here is
            // ignored.
            try
            {
                stream.ReadByte();
            }
            catch { }
        }

        public int ReadTimeout
        {
            get
            {
                return stream.ReadTimeout;
            }
            set
            {
                stream.ReadTimeout = value;
            }
        }

        public int OperationRetryCount
        {
            get
            {
                return this.operationretrycount;
            }
            set
            {
                this.operationretrycount = value;
            }
        }
    }

    public class XModemWriter : XModem
    {
        public event XModemPacketEventHandler XModemPacketEvent;
        public event XModemErrorEventHandler XModemErrorEvent;

        public XModemWriter(Stream stream)
            : base(stream)
        {
        }

        public void Send(Stream file)
        {
            XModemPacket packet = new XModemPacket();
            int errorcount = 0;
            byte b;
            byte[] filedata = new byte[128];
            bool done = false;
            bool eof = false;

            // Block 1 is loaded before the loop but not sent; the receiver's opening NAK triggers
            // its first transmission through the NAK case.
            int len = file.Read(filedata, 0, filedata.Length);
            packet.PacketNumber = 1;
            packet.SetData(filedata, len);

            while (!done)
            {
                // Checked at the top of each pass, so the limit counts failures since the last
                // ACK; the error event fires before the exception is thrown.
                if (errorcount == this.OperationRetryCount)
                {
                    Exception x = new Exception("The number of errors has reached the limit.");

                    if (this.XModemErrorEvent != null)
                        this.XModemErrorEvent(this, new XModemErrorEventArgs(x.Message, x));

                    throw x;
                }

                try
                {
                    b = this.ReadByte();
                }
                catch (Exception x)
                {
                    errorcount++;

                    if (this.XModemErrorEvent != null)
                        this.XModemErrorEvent(this, new XModemErrorEventArgs("Timed out waiting for reply.", x));

                    continue;
                }

                switch ((ControlChar)b)
                {
                    case ControlChar.ACK:
                        // eof was set by the previous read, so this ACK confirms the last, short
                        // block and only EOT remains.
                        if (eof)
                        {
                            this.Write(ControlChar.EOT);
                            done = true;
                        }
                        else
                        {
                            len = file.Read(filedata, 0, filedata.Length);
                            // A short read marks the last block. A 300-byte file goes out in
                            // blocks of 128, 128 and 44 bytes, with EOT after the ACK of the
                            // third; for 256 bytes the read after block 2 returns 0 and EOT is
                            // sent at once.
                            eof = (len < filedata.Length);

                            if (len == 0)
                            {
                                this.Write(ControlChar.EOT);
                                // The method returns right after EOT without waiting for the
                                // receiver's ACK.
                                done = true;
                            }
                            else
                            {
                                packet.PacketNumber++;
                                packet.SetData(filedata, len);
                                this.Write(packet.GetBytes());

                                if (this.XModemPacketEvent != null)
                                    this.XModemPacketEvent(this, new XModemPacketEventArgs(packet));
                            }
                        }

                        errorcount = 0;
                        break;
                    case ControlChar.NAK:
                        // Resends the current block, which is also how block 1 goes out the first
                        // time.
                        this.Write(packet.GetBytes());
                        errorcount++;
                        break;
                    case ControlChar.CAN:
                        Exception x = new Exception("The operation was cancelled by the remote user.");

                        if (this.XModemErrorEvent != null)
                            this.XModemErrorEvent(this, new XModemErrorEventArgs(x.Message, x));

                        throw x;
                    default:
                        errorcount++;
                        break;
                }
            }
        }
    }

    public class XModemReader : XModem
    {
        public event XModemPacketEventHandler XModemPacketEvent;
        public event XModemErrorEventHandler XModemErrorEvent;

        public XModemReader(Stream stream)
            : base(stream)
        {
        }

        public void Recieve(Stream file)
        {
            // The opening NAK asks the sender to start with block 1.
            this.Write(ControlChar.NAK);

            byte[] packetdata = new byte[132];
            byte[] filedata = null;
            // Number of the block expected next; blocks below it are duplicates.
            byte packetnum = 1;

            int operationerror = 0;
            bool done = false;

            while (!done)
            {
                if (operationerror == this.OperationRetryCount)
                {
                    Exception x = new Exception("The number of errors has reached the limit.");

                    if (this.XModemErrorEvent != null)
                        this.XModemErrorEvent(this, new XModemErrorEventArgs(x.Message, x));

                    throw x;
                }

                try
                {
                    packetdata[0] = this.ReadByte();
                }
                catch (Exception x)
                {
                    this.Write(ControlChar.NAK);
                    operationerror++;

                    if (this.XModemErrorEvent != null)
                        this.XModemErrorEvent(this, new XModemErrorEventArgs("Timed out waiting for packet.", x));

                    continue;
                }

                switch ((ControlChar)packetdata[0])
                {
                    case ControlChar.SOH:
                        try
                        {
                            Array.Copy(this.ReadBuffer(131), 0, packetdata, 1, 131);
                        }
                        catch (Exception x)
                        {
                            this.Write(ControlChar.NAK);
                            operationerror++;

                            if (this.XModemErrorEvent != null)
                                this.XModemErrorEvent(this, new XModemErrorEventArgs("Short packet.", x));

                            // A break inside these catch blocks leaves only the switch, so after
                            // the NAK the loop goes on to the next header.
                            break;
                        }

                        XModemPacket packet;

                        try
                        {
                            // XModemPacket parses the raw bytes and throws when it does not accept
                            // them, and that is answered with NAK.
                            packet = new XModemPacket(packetdata);
                        }
                        catch (Exception x)
                        {
                            this.Write(ControlChar.NAK);
                            operationerror++;

                            if (this.XModemErrorEvent != null)
                                this.XModemErrorEvent(this, new XModemErrorEventArgs("Bad packet", x));

                            break;
                        }

                        if (packet.PacketNumber < packetnum)
                        {
                            // A repeat of an already accepted block, sent again because its ACK
                            // was lost; it is acknowledged but not written, and the error count is
                            // left as it is.
                            this.Write(ControlChar.ACK);
                        }
                        else if (packet.PacketNumber == packetnum)
                        {
                            this.Write(ControlChar.ACK);
                            packetnum++;
                            operationerror = 0;

                            // Each accepted block is held back and written only when the next one
                            // arrives, so the last block is still in filedata when EOT comes and
                            // its padding can be trimmed.
                            if (filedata != null)
                                file.Write(filedata, 0, filedata.Length);

                            filedata = packet.GetData(true);

                            if (this.XModemPacketEvent != null)
                            {
                                this.XModemPacketEvent(this, new XModemPacketEventArgs(packet));
                            }
                        }
                        else
                        {
                            // A block ahead of the expected number: one byte is purged and a NAK
                            // asks for a resend.
                            this.Purge();
                            this.Write(ControlChar.NAK);
                            operationerror++;

                            if (this.XModemErrorEvent != null)
                                this.XModemErrorEvent(this, new XModemErrorEventArgs("Packet sequense error.", new System.Exception()));
                        }
                        break;
                    case ControlChar.EOT:
                        this.Write(ControlChar.ACK);
                        done = true;

                        // EOT before any block leaves the target stream untouched.
                        if (filedata == null)
                            break;

                        int len = filedata.Length;

                        // Trailing 0x1A bytes are XModem padding. GetByteIndex finds where that
                        // run starts, so a block of 44 data bytes followed by 84 padding bytes
                        // writes 44.
                        if (filedata[filedata.Length - 1] == 0x1A)
                            len = this.GetByteIndex(filedata, 0x1A);

                        file.Write(filedata, 0, len);
                        break;
                    case ControlChar.CAN:
                        Exception x1 = new Exception("The operation was cancelled by the remote user.");

                        if (this.XModemErrorEvent != null)
                            this.XModemErrorEvent(this, new XModemErrorEventArgs(x1.Message, x1));

                        throw x1;
                    default:
                        // An unknown header byte costs one purged byte, a NAK and an error.
                        this.Purge();
                        this.Write(ControlChar.NAK);
                        operationerror++;

                        if (this.XModemErrorEvent != null)
                            this.XModemErrorEvent(this, new XModemErrorEventArgs("Invalid packet header.", new Exception("Invalid packet header: " + packetdata[0].ToString() + ".")));

                        break;
                }
            }
        }

        private int GetByteIndex(byte[] array, byte lookfor)
        {
            // Scans backwards while bytes equal lookfor and returns the first index of that
            // trailing run, or -1 when the last byte differs; a block made entirely of padding
            // gives 0.
            int i = -1;

            for (int n = array.Length - 1; n >= 0; n--)
            {
                if (array[n] != lookfor)
                    break;
                i = n;
            }

            return i;
        }
    }
}
