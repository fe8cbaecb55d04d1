/*
 * Shared network and FTP vocabulary: packet kinds and flags, FTP transfer settings, and delegate
 * signatures for errors, received datagrams, client connections and FTP events.
 */
using System;
using System.Text;
using System.Net;

namespace Syvidex.Net
{
	public enum NetworkPacketType
	{
		None=0,
	
		/// <summary>
		/// Values are character codes, so a char cast gives '*', '+' or '-' (42, 43, 45).
		/// </summary>
		Request='*',
		
		PositiveReply='+',
		
		NegativeReply='-',
	}
	
	/// <summary>
	/// A combinable bit set: a packet with both parameters and data has the value 3.
	/// </summary>
	[Flags]
	public enum NetworkPacketFlags
	{
		None=0,
		
		ContainsParameters=1,

		ContainsData=2
	}
	
	public enum FtpCommandEventType
	{
		Request,
		
		Reply
	}
	
	public enum FtpTransferEncoding
	{
		None,
		
		Binary,
		
		Ascii
	}
	
	public enum FtpTransferDirection
	{
		None,
		
		Upload,
		
		Download
	}
	
	public enum FtpFileType
	{
		None,
		
		File,
		
		Directory,
		
		Link
	}
	
	public delegate void ExceptionHandler(object sender, Exception x);
	
	public delegate void DataRecievedHandler(object sender, byte[] dgram, IPEndPoint ep);

	public delegate void ClientConnectHandler(object sender, TcpConnectionContext context);

	public delegate void FtpCommandEventHandler(object sender, FtpCommandEventArgs e);
	
	public delegate void FtpTransferEventHandler(object sender, FtpTransferEventArgs e);

	/// <summary>
	/// Both FTP event argument classes carry no data of their own.
	/// </summary>
	public class FtpCommandEventArgs : EventArgs
	{
	}

	public class FtpTransferEventArgs : EventArgs
	{
	}
}
