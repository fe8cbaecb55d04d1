/*
 * Provides typed reads and writes on top of two abstract byte-level methods, Read and Write, which
 * a subclass implements for its transport. Every read goes through ReadBuffer, which keeps calling
 * Read until the requested count has arrived, and every write ends in Write(byte[], int, int).
 * Numbers are converted with BitConverter and so use the machine's byte order. Text uses an
 * encoding limited to single-byte encodings or UTF-16, so a character count maps to a fixed byte
 * count.
 */
using System;
using System.IO;
using System.Text;

namespace Syvidex.IO
{
    public abstract class ConnectionBase : IConnection
    {
        private Encoding encoding = Encoding.Default;
        private string newline = "\r\n";

        #region Block read methods

        public byte[] ReadBuffer(int size)
        {
            byte[] buf = new byte[size];
            int count = 0;
            while (count < size)
            {
                int read = Read(buf, count, size - count);
                // Read returning 0 is taken as the peer closing the connection, so a caller never
                // gets a partly filled buffer.
                if (read == 0)
                    throw new IOException("The connection was closed by the remote host.");
                count += read;
            }
            return buf;
        }

        public byte ReadByte()
        {
            return this.ReadBuffer(1)[0];
        }

        public bool ReadBoolean()
        {
            // Any non-zero byte reads as true.
            return this.ReadBuffer(1)[0] > 0;
        }

        public char ReadChar()
        {
            return ReadString(1)[0];
        }

        public short ReadInt16()
        {
            return BitConverter.ToInt16(ReadBuffer(2), 0);
        }

        public ushort ReadUInt16()
        {
            return BitConverter.ToUInt16(ReadBuffer(2), 0);
        }

        public int ReadInt32()
        {
            return BitConverter.ToInt32(ReadBuffer(4), 0);
        }

        public uint ReadUInt32()
        {
            return BitConverter.ToUInt32(ReadBuffer(4), 0);
        }

        public string ReadString(int length)
        {
            int realLength;

            // Converts a character count to a byte count: ReadString(5) reads 5 bytes with a
            // single-byte encoding and 10 with Encoding.Unicode. The check repeats the setter's
            // rule because subclasses may override Encoding without it.
            if (this.Encoding.IsSingleByte)
                realLength = length;
            else if (this.Encoding == Encoding.Unicode)
                realLength = length * 2;
            else
                throw new InvalidOperationException("The specified encoding can't be used for string read operations.");

            return this.Encoding.GetString(ReadBuffer(realLength));
        }

        public virtual string ReadLine()
        {
            StringBuilder sb = new StringBuilder(1024);
            char c;

            while (true)
            {
                // Reads one character at a time up to a line feed and drops every carriage return,
                // so both "\n" and "\r\n" endings work. It blocks until a line feed arrives or
                // ReadBuffer throws.
                c = this.ReadString(1)[0];

                switch (c)
                {
                    case '\r':
                        break;
                    case '\n':
                        return sb.ToString();
                    default:
                        sb.Append(c);
                        break;
                }
            }
        }
        #endregion

        #region Block write methods

        public void Write(byte[] buffer)
        {
            this.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Goes through the current encoding, so a char becomes one byte or two.
        /// </summary>
        public void Write(char value)
        {
            this.Write(value.ToString());
        }

        public void Write(byte value)
        {
            this.Write(new byte[] { value });
        }

        public void Write(bool value)
        {
            // BitConverter writes a bool as a single byte.
            this.Write(BitConverter.GetBytes(value));
        }

        public void Write(short value)
        {
            this.Write(BitConverter.GetBytes(value));
        }

        public void Write(ushort value)
        {
            this.Write(BitConverter.GetBytes(value));
        }

        public void Write(int value)
        {
            this.Write(BitConverter.GetBytes(value));
        }

        public void Write(uint value)
        {
            this.Write(BitConverter.GetBytes(value));
        }

        public void Write(string value)
        {
            this.Write(this.Encoding.GetBytes(value));
        }

        public void WriteLine(string value)
        {
            // Appends NewLine, which is "\r\n" by default; ReadLine strips both of its characters.
            this.Write(value + this.newline);
        }
        #endregion

        #region IConnection Members

        public abstract int Read(byte[] buffer, int offset, int size);

        public abstract void Write(byte[] buffer, int offset, int size);

        public virtual Encoding Encoding
        {
            get
            {
                return this.encoding;
            }
            set
            {
                if (value.IsSingleByte || value == Encoding.Unicode)
                    this.encoding = value;
                else
                    throw new InvalidOperationException("The encoding " + value.ToString() + " is not supported in this context.");
            }
        }

        public string NewLine
        {
            get
            {
                return this.newline;
            }
            set
            {
                this.newline = value;
            }
        }
		#endregion
	}
}
