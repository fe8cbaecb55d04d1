/*
 * Wraps a Stream with an Encoding to read and write bytes, primitive values, strings and text
 * lines. The raw Read loops until the exact byte count has arrived. Raw Read and Write turn an
 * IOException into the ConnectionLost event when a handler is attached, and rethrow it otherwise.
 * The typed helpers are built on ReadBuffer and WriteBuffer, and numbers go through BitConverter
 * in machine byte order. The stream and encoding can be replaced at any time through the
 * properties; each call checks the one it needs.
 */
using System;
using System.Text;
using System.IO;
using System.Net.Sockets;

namespace Syvidex.IO
{
	public class Connection : IConnection
	{
		#region Private Members

		private Stream stream;
		private Encoding encoding;
		
		#endregion
		#region Constructors

		public Connection(Stream stream, Encoding encoding)
		{
			this.stream = stream;
			this.encoding = encoding;
		}

		/// <summary>
		/// Encoding.Default depends on the platform and system settings, so both ends must agree on
		/// the encoding for text to round-trip.
		/// </summary>
		public Connection(Stream stream) : this(stream, Encoding.Default) { }
		/// <summary>
		/// Leaves the stream null, so a Stream must be assigned before any read or write, or those
		/// calls throw InvalidOperationException.
		/// </summary>
		public Connection() : this(null, Encoding.Default) { }
		
		#endregion
		#region Methods

		/// <summary>
		/// Closes the underlying stream but keeps it assigned, so later calls reach the closed
		/// stream itself.
		/// </summary>
		public virtual void Close()
		{
			if (stream != null)
				stream.Close();
		}

		#endregion
		#region Properties

		public Stream Stream
		{
			get { return this.stream; }
			set { this.stream = value; }
		}

		public Encoding Encoding
		{
			get { return this.encoding; }
			set { this.encoding = value; }
		}
		
		#endregion
		#region Events

		/// <summary>
		/// Raised in place of throwing when Read or Write hits an IOException. With no subscriber,
		/// the exception propagates to the caller.
		/// </summary>
		public event EventHandler ConnectionLost;

		#endregion
		#region Read Methods

		public int Read (byte[] buffer, int offset, int size)
		{
			if (stream == null)
				throw new InvalidOperationException("No stream is assigned");

			if (!stream.CanRead)
				throw new InvalidOperationException("Can't read from the assigned stream.");

			if (size < 0)
				throw new ArgumentException("The Size parameter can't be less than zero.");

			if (size == 0)
				return 0;

			// Stream.Read may return fewer bytes than requested, so the loop keeps going until the
			// count is reached; asking for 10 bytes and receiving 4 and then 6 ends with total 10.
			int total = 0;
			while (total < size)
			{
				try
				{
					int count = stream.Read(buffer, offset + total, size - total);
					// A zero return means the stream has ended. Turning it into an IOException
					// sends it through the same ConnectionLost handling as a real I/O failure.
					if (count == 0)
						throw new IOException("The connection was closed by the remote host.");
					total += count;
				}
				catch (IOException)
				{
					if (ConnectionLost != null)
					{
						ConnectionLost(this, new EventArgs());
						// After the handler runs, the method returns 0 even if some bytes were
						// already copied into the buffer.
						return 0;
					}
					else
						throw;
				}
			}
			return total;
		}
		
		[Obsolete("Use Connection.Read(Byte[],Int32,Int32)")]
		public int ReadBuffer(byte[] buffer, int len)
		{
			return Read(buffer, 0, len);
		}

		/// <summary>
		/// A short result can only come from the ConnectionLost path returning 0. It is turned into
		/// an IOException here, so every typed reader either gets a full buffer or an exception.
		/// </summary>
		public byte[] ReadBuffer(int len)
		{
			byte[] buffer = new byte[len];
			if (Read(buffer, 0, len) < len)
				throw new IOException("The connection was closed by the remote host.");
			return buffer;
		}

		public string ReadString(int len)
		{
			if (encoding == null)
				throw new InvalidOperationException("No encoding is assigned.");

			if (len <= 0)
				return String.Empty;

			// With a single-byte encoding, len bytes decode to exactly len characters, so one bulk
			// read is enough.
			if (encoding.IsSingleByte)
				return encoding.GetString(ReadBuffer(len), 0, len);

			// For multi-byte encodings, bytes are fed one at a time through a stateful Decoder
			// until len characters exist. GetChars returns 0 while a sequence is incomplete: UTF-8
			// "é" gives 0 for its first byte and 1 for its second. The extra slot leaves room for
			// a surrogate pair completed by the last byte.
			Decoder decoder = encoding.GetDecoder();
			char[] chars = new char[len + 1];
			int count = 0;
			while (count < len)
				count += decoder.GetChars(ReadBuffer(1), 0, 1, chars, count);
			return new string(chars, 0, count);
		}

		public byte ReadByte()
		{
			return ReadBuffer(1)[0];
		}

		[Obsolete("Use Connection.ReadBoolean()")]
		public bool ReadBool()
		{
			return this.ReadBoolean();
		}

		public bool ReadBoolean()
		{
			return ReadBuffer(1)[0] > 0;
		}

		public char ReadChar()
		{
			// One character may use several bytes, depending on the encoding.
			return ReadString(1)[0];
		}

		public short ReadInt16()
		{
			// BitConverter uses the machine's byte order, so the peer must use the same order as
			// the Write overloads below.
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

		public string ReadLine()
		{
			if (stream == null)
				throw new InvalidOperationException("No stream is assigned.");

			if (encoding == null)
				throw new InvalidOperationException("No encoding is assigned.");

			if (!stream.CanRead)
				throw new InvalidOperationException("Can't read from the stream.");

			Decoder decoder = encoding.GetDecoder();
			StringBuilder line = new StringBuilder();
			char[] chars = new char[2];
			int b;
			// Reads bytes straight from the stream rather than through Read. End of stream
			// therefore ends the line instead of throwing, and ConnectionLost is never raised
			// here.
			while ((b = stream.ReadByte()) >= 0)
			{
				// Each byte is decoded as it arrives. The two-slot buffer can hold a surrogate
				// pair, and only a decoded '\n' ends the line.
				int count = decoder.GetChars(new byte[] { (byte)b }, 0, 1, chars, 0);
				if (count > 0 && chars[0] == '\n')
					break;
				line.Append(chars, 0, count);
			}
			// Null means the stream ended before any character was read. Trailing carriage returns
			// are trimmed, so "abc\r\n" reads as "abc".
			return b < 0 && line.Length == 0 ? null : line.ToString().TrimEnd('\r');
		}

		#endregion
		#region Write Methods

		public void Write(byte[] buffer, int offset, int size)
		{
			if (stream == null)
				throw new InvalidOperationException("No stream is assigned.");

			if (!stream.CanWrite)
				throw new InvalidOperationException("Can't read from the assigned stream.");

			if (size < 0)
				throw new ArgumentException("The Size parameter can't be less than zero.");

			if (size == 0)
				return;

			try
			{
				// A single Stream.Write call. On an IOException, an attached ConnectionLost
				// handler is raised and the method returns without throwing.
				stream.Write(buffer, offset, size);
			}
			catch (IOException)
			{
				if (ConnectionLost != null)
					ConnectionLost(this, new EventArgs());
				else
					throw;
			}

		}

		[Obsolete("Use Connection.Write(Byte[],Int32,Int32)")]
		public void WriteBuffer(byte[] buffer, int offset, int size)
		{
			this.Write(buffer, offset, size);
		}

		[Obsolete("Use Connection.Write(Byte[])")]
		public void WriteBuffer(byte[] buffer)
		{
			this.Write(buffer, 0, buffer.Length);
		}

		public void Write(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		public void Write(string value)
		{
			if (encoding == null)
				throw new InvalidOperationException("No encoding is assigned.");

			// No length is written before the bytes, so the reader has to know the size in
			// advance, for example by using ReadString with a character count or ReadLine.
			WriteBuffer(encoding.GetBytes(value));
		}

		public void Write(char value)
		{
			Write(value.ToString());
		}

		public void Write(byte value)
		{
			WriteBuffer(new byte[] { value });
		}

		public void Write(bool value)
		{
			// BitConverter writes a bool as one byte, and ReadBoolean treats any nonzero byte as
			// true.
			WriteBuffer(BitConverter.GetBytes(value));
		}
		public void Write(short value)
		{
			WriteBuffer(BitConverter.GetBytes(value));
		}

		public void Write(ushort value)
		{
			WriteBuffer(BitConverter.GetBytes(value));
		}

		public void Write(int value)
		{
			WriteBuffer(BitConverter.GetBytes(value));
		}

		public void Write(uint value)
		{
			WriteBuffer(BitConverter.GetBytes(value));
		}

		public void WriteLine(string value)
		{
			// Appends CR LF, which ReadLine removes on the other side.
			Write(value + "\r\n");
		}
		#endregion
	}
}
