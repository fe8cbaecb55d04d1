/*
 * Wraps a NetworkStream taken from a socket, a TcpClient or a new connection to a host and port,
 * and offers blocking reads and writes that count the bytes moved. Read loops until the whole
 * requested length has arrived and treats a zero-byte read as the remote side closing. Close
 * releases the stream, the client and the socket in turn.
 */
using System;
using System.Net.Sockets;
using System.IO;
using Syvidex.IO;

namespace Syvidex.Net
{
	public class TcpConnection : ConnectionBase, IConnection, IConnectionController, IDisposable
	{
		Socket socket = null;
		TcpClient client = null;
		protected NetworkStream stream = null;
		int readtimeout = 30000;	//by default, 30 seconds

		public event EventHandler Connected;
		public event EventHandler Disconnected;
		public event EventHandler ConnectFailed;
		public event EventHandler ConnectionLost;

		public TcpConnection()
		{
		}

		public TcpConnection(Socket socket)
		{
			this.socket = socket;
			this.stream = new NetworkStream(socket);
			InitializeStream();
		}

		public TcpConnection(TcpClient client)
		{
			this.client = client;
			this.stream = client.GetStream();
			InitializeStream();
		}

		public TcpConnection(string hostname, int port)
		{
			client = new TcpClient(hostname, port);
			this.stream = client.GetStream();
			InitializeStream();
		}

		/// <summary>
		/// Writes give up after five seconds, while -1 leaves reads without a timeout, so Read
		/// blocks until data arrives or the connection closes.
		/// </summary>
		private void InitializeStream()
		{
			if (stream != null)
			{
				stream.WriteTimeout = 5000;
				stream.ReadTimeout = -1;
			}
		}

		protected virtual void OnConnected()
		{
			if (Connected != null) Connected(this, new EventArgs());
		}

		protected virtual void OnDisconnected()
		{
			if (Disconnected != null) Disconnected(this, new EventArgs());
		}

		protected virtual void OnConnectFailed()
		{
			if (ConnectFailed != null) ConnectFailed(this, new EventArgs());
		}

		private int InternalRead(byte[] buffer, int offset, int size)
		{
			return stream.Read(buffer, offset, size);
		}

		/// <summary>
		/// Waits at most readtimeout milliseconds, 30000 by default, and throws TimeoutException on
		/// expiry; a zero-byte completion of a non-empty request throws IOException.
		/// </summary>
		private int ReadAsync(byte[] buffer, int offset, int size)
		{
			IAsyncResult ar = stream.BeginRead(buffer, offset, size, null, stream);
			if (ar.AsyncWaitHandle.WaitOne(readtimeout, false))
			{
				int count = stream.EndRead(ar);
				if (count == 0 && size > 0)
					throw new IOException("An asynchronous read operation returned null.");
				else
					return count;
			}
			else
				throw new TimeoutException();
		}

		/// <summary>
		/// Copies in 8192-byte chunks until Read on the source returns 0; that last pass writes
		/// zero bytes.
		/// </summary>
		public void Write(Stream data)
		{
			int chunk = 8192;
			int c;

			byte[] buffer = new byte[chunk];
			do
			{
				c = data.Read(buffer, 0, chunk);
				Write(buffer, 0, c);
			} while (c > 0);
		}

		/// <summary>
		/// Setting before a stream exists does nothing, while getting then throws.
		/// </summary>
		public int ReadTimeout
		{
			set
			{
				if (stream != null)
					stream.ReadTimeout = value;
			}
			get
			{
				if (stream != null)
					return stream.ReadTimeout;
				else
					throw new InvalidOperationException("Stream is not assigned.");
			}
		}

		public bool DataAvailable
		{
			get
			{
				return stream.DataAvailable;
			}
		}

		public long BytesRead { get; private set; }

		public long BytesWritten { get; private set; }

		/// <summary>
		/// Unlike Stream.Read, returns only once exactly size bytes have arrived; e.g. 10 bytes
		/// arriving as 4 then 6 take two passes. BytesRead grows only after the whole block, so a
		/// failure part-way counts nothing.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int size)
		{
			if (stream == null)
				throw new InvalidOperationException("No stream is assigned");
			if (!stream.CanRead)
				throw new InvalidOperationException("Can't read from the assigned stream.");
			if (size < 0)
				throw new ArgumentException("The Size parameter can't be less than zero.");
			if (size == 0)
				return 0;

			int bytes = 0;
			while (bytes < size)
			{
				int count = InternalRead(buffer, offset + bytes, size - bytes);
				if (count == 0)
					throw new IOException("The connection was closed by the remote host.");
				bytes += count;
			}

			BytesRead += bytes;

			return bytes;
		}

		public override void Write(byte[] buffer, int offset, int size)
		{
			stream.Write(buffer, offset, size);
			BytesWritten += size;
		}

		public void Open()
		{
		}

		/// <summary>
		/// client and socket are set to null so a second Close skips them; the stream field is
		/// kept.
		/// </summary>
		public void Close()
		{
			if (stream != null)
				stream.Close();
			if (client != null)
			{
				client.Close();
				client = null;
			}
			if (socket != null)
			{
				socket.Close();
				socket = null;
			}
		}

		/// <summary>
		/// Reports only whether a stream exists and can be read; the network is not checked.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				if (stream == null)
					return false;
				return stream.CanRead;
			}
		}

		public void Dispose()
		{
			Close();
		}
	}
}
