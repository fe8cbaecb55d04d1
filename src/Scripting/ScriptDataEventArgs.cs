/*
 * Carries one value between the script engine and its host for trace, output and input. Data is
 * writable so an input handler can hand a value back to the engine.
 */
using System;

namespace Syvidex.Scripting
{
	public class ScriptDataEventArgs : EventArgs
	{
		private Object data;

		#region Constructors

		public ScriptDataEventArgs(object data)
		{
			this.Data = data;
		}

		#endregion
		#region Properties

		public Object Data
		{
			get { return data; }
			set { data = value; }
		}

		#endregion
	}
}
