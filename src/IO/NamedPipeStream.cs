/*
 * Wraps a FileStream opened in overlapped mode on a Windows named-pipe handle and forwards the
 * Stream members to it. CreateNew makes the local server end and Accept waits for a client on it.
 * OpenExisting opens a client end. Connect first reads a 16-byte GUID from the named pipe, then
 * reopens the pipe named by that GUID.
 */
using System;
using System.IO;
using System.Threading;
using Syvidex.Interop;
using Microsoft.Win32.SafeHandles;

namespace Syvidex.IO
{
	public class NamedPipeStream : System.IO.Stream
	{
		private const int BUFFER_SIZE = 4092;
		private FileStream stream;

		#region Constructor
		internal NamedPipeStream(FileStream stream)
		{
			this.stream = stream;
		}
		protected override void Dispose(bool disposing)
		{
			// Closes and drops the inner stream once; a second dispose finds it null and does
			// nothing.
			if(disposing && stream != null)
			{
				stream.Close();
				stream = null;
			}
		}
		#endregion
		#region Createpipe
		private static SafeFileHandle CreatePipe(string pipe)
		{
			// Creates a duplex byte-mode pipe with unlimited instances, using BUFFER_SIZE for both
			// the in and out buffers.
			return Kernel.CreateNamedPipe(
				pipe,
				Kernel.OpenMode.Duplex | Kernel.OpenMode.FileFlagOverlapped,
				Kernel.PipeMode.Byte,
				Kernel.PIPE_UNLIMITED_INSTANCES,
				BUFFER_SIZE, BUFFER_SIZE,
				0, IntPtr.Zero);
		}
		private static SafeFileHandle OpenPipe(string pipe)
		{
			SafeFileHandle sfhandle = null;
			// Makes up to five attempts 200 ms apart, about one second of waiting, before the
			// invalid handle is returned for the caller to reject.
			for (int i = 0; i < 5; i++)
			{
				sfhandle = Kernel.CreateFile(
					pipe, Kernel.FileAccess.GenericRead | Kernel.FileAccess.GenericWrite,
					0, IntPtr.Zero, Kernel.FileMode.OpenExisting, Kernel.FILE_FLAG_OVERLAPPED,
					IntPtr.Zero);
				if (sfhandle.IsInvalid)
					Thread.Sleep(200);
				else
					return sfhandle;
			}
			return sfhandle;
		}
		public static NamedPipeStream OpenExisting(string pipename, string servername)
		{
			string name = string.Format(@"\\{0}\pipe\{1}", servername, pipename);
			SafeFileHandle sfhandle = OpenPipe(name);
			if (sfhandle.IsInvalid)
				throw new IOException("Could not connect to pipe " + name + ".");
			return new NamedPipeStream(new FileStream(sfhandle, FileAccess.ReadWrite, BUFFER_SIZE, true));
		}
		public static NamedPipeStream OpenExisting(string pipename)
		{
			return OpenExisting(pipename, ".");
		}
		public static NamedPipeStream Connect(string pipename, string servername)
		{
			using (NamedPipeStream firstpipe = OpenExisting(pipename, servername))
			{
				byte[] buffer = new byte[16];
				// A 16-byte buffer is read through Connection and turned into a Guid, whose
				// byte-array constructor needs exactly 16 bytes.
				new Connection(firstpipe).Read(buffer, 0, buffer.Length);
				Guid g = new Guid(buffer);
				// "N" formats the GUID as 32 hex digits without hyphens, and the using block
				// closes the first pipe after the second one is opened.
				return OpenExisting(g.ToString("N"), servername);
			}
		}
		public static NamedPipeStream CreateNew(string pipename)
		{
			string name = @"\\.\pipe\" + pipename;
			SafeFileHandle sfhandle = CreatePipe(name);
			if (sfhandle.IsInvalid)
				throw new IOException("Could not create pipe " + name + ".");
			return new NamedPipeStream(new FileStream(sfhandle, FileAccess.ReadWrite, BUFFER_SIZE, true));
		}
		#endregion
		#region Accept
		/// <summary>
		/// A positive result from the connect call is reported as true; the call runs on this
		/// stream's pipe handle, so it applies to a pipe from CreateNew.
		/// </summary>
		public bool Accept()
		{
			return Kernel.ConnectNamedPipe(stream.SafeFileHandle, IntPtr.Zero) > 0;
		}
		#endregion

		#region Stream interface
		public override bool CanRead
		{
			get { return stream.CanRead; }
		}
		public override bool CanSeek
		{
			get { return false; }
		}
		public override bool CanWrite
		{
			get { return stream.CanWrite; }
		}

		public override void Flush()
		{
			stream.Flush();
		}

		public override long Length
		{
			get { return stream.Length; }
		}

		public override long Position
		{
			get { return stream.Position; }
			set { stream.Position = value; }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return stream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return stream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			stream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}
		#endregion
	}
}
