/*
 * Passed to ExtendedCommand handlers with the command name, the evaluated arguments and the
 * context. A handler that recognizes the command sets IsValidCommand and may set ReturnValue,
 * which the engine stores in "_".
 */
using System;

namespace Syvidex.Scripting
{
	public class ScriptStatementEventArgs : EventArgs
	{
		#region Private Members

		private string command;
		private IArguments arguments;
		private ScriptContext context;
		private object returnvalue;
		private bool validcommand;
		
		#endregion
		#region Constructors
				
		public ScriptStatementEventArgs(string command, IArguments args, ScriptContext context)
		{
			Command = command;
			Arguments = args;
			Context = context;
			// An accepted command that sets nothing leaves an empty string in "_", not null. A
			// command no handler accepts stays invalid and makes the engine throw.
			ReturnValue = String.Empty;
			IsValidCommand = false;
		}
		
		#endregion
		#region Properties

		public string Command
		{
			get { return command; }
			private set { command = value; }
		}

		public IArguments Arguments
		{
			get { return arguments; }
			private set { arguments = value; }
		}

		/// <summary>
		/// Gives handlers direct access to the script's variables, so a command can read or add
		/// variables beyond its return value.
		/// </summary>
		public ScriptContext Context
		{
			get { return context; }
			private set { context = value; }
		}

		public object ReturnValue
		{
			get { return returnvalue; }
			set { returnvalue = value; }
		}

		public bool IsValidCommand
		{
			get { return validcommand; }
			set { validcommand = value; }
		}
		
		#endregion
	}
}
