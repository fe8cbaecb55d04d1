/*
 * Byte-stream connection contract with raw buffer access and typed reads and writes of primitives,
 * strings and lines, plus a set of control-character codes.
 */
using Syvidex.Net;

namespace Syvidex.IO
{
	public interface IConnection
	{
		int Read(byte[] buffer, int offset, int size);

		void Write(byte[] buffer, int offset, int size);

		byte[] ReadBuffer(int size);
		
		string ReadString(int length);

		string ReadLine();
        
        byte ReadByte();
		
		bool ReadBoolean();
		
		char ReadChar();
		
		short ReadInt16();
		
		ushort ReadUInt16();
		
		int ReadInt32();
		
		uint ReadUInt32();
		
		void Write(byte[] buffer);

		void Write(string value);

		void Write(char value);
		
		void Write(byte value);
		
		void Write(bool value);
		
		void Write(short value);
		
		void Write(ushort value);

		void Write(int value);

		void Write(uint value);
		
		void WriteLine(string value);
	}
	
	/// <summary>
	/// Values are the ASCII codes, so casting to byte gives the wire byte: ACK is 0x06 and NAK is
	/// 0x15.
	/// </summary>
	public enum ControlChar
	{
		SOH=0x01,
	
		EOT=0x04,
		
		ACK=0x06,
		
		NAK=0x15,
		
		CAN=0x18
	}
}
