/*
 * Exception for script errors whose message ends with the line number, so ("Bad token", 5) gives
 * "Bad token [Line: 5]". The engine passes -1 when it has no line.
 */
using System;

namespace Syvidex.Scripting
{
	public class ScriptException : Exception
	{
		#region Constructors

		public ScriptException(string message, int line, Exception innerException) : base(String.Format("{0} [Line: {1}]", message, line), innerException) { }
		public ScriptException(string message, int line) : this(message, line, null) { }

		#endregion
	}
}
