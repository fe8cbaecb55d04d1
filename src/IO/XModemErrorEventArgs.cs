/*
 * Event data pairing an error message with the exception behind it, both set once in the
 * constructor and exposed read-only.
 */
using System;

namespace Syvidex.IO
{
	public class XModemErrorEventArgs : EventArgs
	{
		private string message;
		private Exception x;
		
		public XModemErrorEventArgs(string message, Exception x)
		{
			this.message = message;
			this.x = x;
		}
		
		public string Message
		{
			get
			{
				return message;
			}
		}
		
		public Exception Exception
		{
			get
			{
				return x;
			}
		}
	}
}
