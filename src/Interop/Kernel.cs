/*
 * P/Invoke declarations for kernel32 named pipes. CreateNamedPipe makes the server end, CreateFile
 * opens a client end, and ConnectNamedPipe waits for a client. The enums hold only the Win32
 * values used here: duplex and overlapped open modes, byte pipe mode, generic read and write, and
 * OPEN_EXISTING.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Syvidex.Interop
{
	internal static class Kernel
	{
		/// <summary>
		/// 255 is the Win32 value that lifts the limit on pipe instances when it is passed as
		/// maxinstances.
		/// </summary>
		public const int PIPE_UNLIMITED_INSTANCES = 255;
		public const int FILE_FLAG_OVERLAPPED = 0x40000000;

		[Flags]
		public enum OpenMode : uint
		{
			Duplex = 0x3,
			FileFlagOverlapped = 0x40000000
		}

		public enum PipeMode : uint
		{
			Byte = 0
		}

		[Flags]
		public enum FileAccess : uint
		{
			GenericRead = 0x80000000,
			GenericWrite = 0x40000000
		}

		public enum FileMode : uint
		{
			OpenExisting = 3
		}

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern SafeFileHandle CreateNamedPipe(string name, OpenMode openmode, PipeMode pipemode, int maxinstances, int outbuffersize, int inbuffersize, int defaulttimeout, IntPtr securityattributes);

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern SafeFileHandle CreateFile(string filename, FileAccess access, int sharemode, IntPtr securityattributes, FileMode creationdisposition, int flags, IntPtr templatefile);

		/// <summary>
		/// Because of SetLastError, a caller can read the Win32 error through
		/// Marshal.GetLastWin32Error after a zero return.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern int ConnectNamedPipe(SafeFileHandle pipe, IntPtr overlapped);
	}
}
