/*
 * Interprets a CompiledScript by running each function's elements in order against a
 * ScriptContext, whose variable collection holds all run state. Each statement evaluates its
 * arguments first and then dispatches on the command name: to a built-in, to another function of
 * the script, or to the ExtendedCommand event. Results go to the "_" variable and captured process
 * output goes to "_out". Hosts exchange data with scripts through the Trace, Input and Output
 * events. Calculations and CMD statements run cmd.exe, so they need it to be available.
 */
using System;

namespace Syvidex.Scripting
{
	public class ActionScriptEngine
	{
		#region Private Members

		/// <summary>
		/// Holds the result of the latest statement; assignments copy their value from here.
		/// </summary>
		private static readonly string VAR_RETURN = "_";
		/// <summary>
		/// Holds the captured standard output of the latest RUN or CMD statement.
		/// </summary>
		private static readonly string VAR_OUTPUT = "_out";

		private CompiledScript script;
		private ScriptStatementEventHandler extended_command;
		private ScriptDataEventHandler trace;
		private ScriptDataEventHandler input;
		private ScriptDataEventHandler output;
		/// <summary>
		/// One Random per engine, so repeated RANDOM statements draw from a single sequence.
		/// </summary>
		private readonly Random random = new Random();
				
		#endregion
		#region Constructors

		public ActionScriptEngine(CompiledScript script)
		{
			this.script = script;
		}

		#endregion
		#region Methods

		/// <summary>
		/// Runs the function stored under the empty name, which is the name RunFunction uses when
		/// given null.
		/// </summary>
		public void Run(ScriptContext context)
		{
			RunFunction(null, null, context);
		}

		public void RunFunction(string name, ArgumentValues arguments, ScriptContext context)
		{
			ScriptFunction function = script.Functions.GetFunction(name ?? String.Empty);
			if (function == null)
				throw new ScriptException(String.Format("The function \"{0}\" was not found.", name), -1);

			// Parameters are bound by position: missing arguments become null and extra ones are
			// ignored. They are added to the shared context rather than a new scope, so a
			// parameter overwrites a caller's variable of the same name and is still there after
			// the call.
			for (int i = 0; i < function.Arguments.Count; i++)
			{
				object value = null;
				if ((arguments != null) && (i < arguments.Count))
					value = arguments[i];

				context.Variables.Add(function.Arguments[i], value);

				// Array arguments are also expanded into indexed variables: parameter "list"
				// holding {a,b} adds "list.0" = "a" and "list.1" = "b".
				if (value is ScriptArray)
				{
					ScriptArray list = (ScriptArray)value;
					for (int item = 0; item < list.Count; item++)
						context.Variables.Add(function.Arguments[i] + "." + item, list[item]);
				}
			}

			foreach (ScriptElement element in function.Elements)
				RunElement(element, context);
		}

		private void RunElement(ScriptElement element, ScriptContext context)
		{
			if (element is ScriptStatement)
			{
				RunStatement((ScriptStatement)element, context);
			}
			else if (element is ScriptAssigment)
			{
				ScriptAssigment assignment = (ScriptAssigment)element;
				RunStatement(assignment.Statement, context);
				// The statement runs first and "_" is then copied. A statement that does not set
				// "_", such as TRACE, leaves the earlier value to be assigned.
				context.Variables.Add(assignment.VariableName, context.Variables.GetValue(VAR_RETURN));
			}
			else
				throw new InvalidOperationException("Unsupported script element type.");
		}

		private void RunStatement(ScriptStatement statement, ScriptContext context)
		{
			// Arguments are evaluated before dispatch, even for commands that ignore them.
			ArgumentValues args = EvaluateArguments(statement.Arguments, context);
			if (statement.Command == ActionScript.ID_RETURN)
			{
				context.Variables.Add(VAR_RETURN, args.GetValue(0));
			}
			else if (statement.Command == null)
				context.Variables.Add(VAR_RETURN, args.GetValue(0));
			else if (statement.Command == ActionScript.ID_TRACE)
				OnTrace(args.GetString(0));
			else if (statement.Command == ActionScript.ID_RUN)
				_RUN(args, context.Variables);
			else if (statement.Command == ActionScript.ID_CMD)
				_CMD(args, context.Variables);
			else if (statement.Command == "INPUT")
				_INPUT(args, context.Variables);
			else if (statement.Command == "OUTPUT")
				_OUTPUT(args, context.Variables);
			else if (statement.Command == "RANDOM")
				_RANDOM(args, context.Variables);
			else if (statement.Command == "WAIT")
				_WAIT(args, context.Variables);
			else if (script.Functions.Contains(statement.Command))
				RunFunction(statement.Command, args, context);
			else
				OnExtendedCommand(statement.Command, args, context);
		}

		protected virtual void OnExtendedCommand(string command, ArgumentValues arguments, ScriptContext context)
		{
			// All subscribers share one event args object, so the flag and return value read below
			// are whatever the last handler left.
			bool valid = false;

			if (extended_command != null)
			{
				ScriptStatementEventArgs eventargs = new ScriptStatementEventArgs(command, arguments, context);
				extended_command(this, eventargs);
				if (eventargs.IsValidCommand)
				{
					valid = true;
					context.Variables.Add(VAR_RETURN, eventargs.ReturnValue);
				}
			}

			// When there is no subscriber, or no subscriber accepts the command, a ScriptException
			// is thrown with line -1.
			if (!valid)
				throw new ScriptException("Unknown extended command " + Function.DoubleQuote(command) + ".", -1);
		}

		protected virtual void OnTrace(string data)
		{
			if (trace != null)
				trace(this, new ScriptDataEventArgs(data));
		}

		protected virtual void OnOutput(object data)
		{
			if (output != null)
				output(this, new ScriptDataEventArgs(data));
		}

		/// <summary>
		/// Data starts as null and is taken from e.Data after the handlers run, so with no
		/// subscriber INPUT stores null.
		/// </summary>
		protected virtual void OnInput(out object data)
		{
			data = null;
			if (input != null)
			{
				ScriptDataEventArgs e = new ScriptDataEventArgs(data);
				input(this, e);
				data = e.Data;
			}
		}

		private static ArgumentValues EvaluateArguments(ScriptArgumentCollection arguments, ScriptContext context)
		{
			ArgumentValues values = new ArgumentValues();
			object obj;

			foreach (ScriptArgument argument in arguments)
			{
				switch (argument.Type)
				{
					case ScriptArgumentType.Calculation:
						// A calculation is first expanded like a string and then evaluated by
						// cmd.exe, so its value is the text that command prints.
						obj = ParseCalculation(ParseString(argument.Value, context));
						break;
					case ScriptArgumentType.List:
						obj = ParseList(argument.Value, context);
						break;
					case ScriptArgumentType.Number:
						obj = Function.ParseDouble(argument.Value);
						break;
					case ScriptArgumentType.String:
						obj = ParseString(argument.Value, context);
						break;
					case ScriptArgumentType.Variable:
						// Variable arguments return the stored value as is; they are not passed
						// through string expansion.
						obj = context.Variables.GetValue(argument.Value);
						break;
					default:
						throw new ScriptException("Identifier was not expected.", -1);
				}
				values.Add(obj);
			}
			return values;
		}

		/// <summary>
		/// Runs a hidden process and captures its standard output. All output is read before
		/// WaitForExit, so the child cannot block on a full output pipe. Any exception during start
		/// or read is wrapped in a ScriptException that reports the resource as not found.
		/// </summary>
		private static int StartProcess(string name, string arguments, out string output)
		{
			System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
			psi.CreateNoWindow = true;
			psi.UseShellExecute = false;
			psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
			psi.RedirectStandardOutput = true;
			psi.FileName = name;
			psi.Arguments = arguments;

			try
			{
				using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
				{
					using (System.IO.StreamReader stream = proc.StandardOutput)
						output = stream.ReadToEnd();
					proc.WaitForExit();
					return proc.ExitCode;
				}
			}
			catch (Exception exp)
			{
				throw new ScriptException(String.Format("The resource {0} could not be found.", Function.DoubleQuote(name)), -1, exp);
			}
		}

		private static ScriptArray ParseList(string line, ScriptContext context)
		{
			ScriptArray values = new ScriptArray();
			// Items are split on every comma with no quoting, then trimmed and expanded, so "a, b"
			// becomes {"a","b"}.
			values.AddRange(line.Split(','));
			for (int i = 0; i < values.Count;i ++)
				values[i] = ParseString(values[i].Trim(), context);
			return values;
		}

		private static string ParseString(string line, ScriptContext context)
		{
			// Each call builds a new parser from a snapshot of the current variables, so
			// expansions see values as they are at this moment.
			LineScript parser = new LineScript(context.Variables.ToArray());
			parser.AddStandardMacros();
			return parser.Parse(line);
		}

		private static string ParseCalculation(string line)
		{
			string output;
			// Double quotes are removed so the expression stays inside the single quoted argument.
			// set /a prints its result, so "2*3" gives the output "6". The exit code is ignored.
			StartProcess("cmd.exe", "/c set /a \"" + (line ?? String.Empty).Replace("\"", String.Empty) + "\"", out output);
			return output;
		}

		private static void _RUN(IArguments a, IVariableCollection c)
		{
			string output;
			// The first argument is the program and the second is its command line. The exit code
			// goes to "_" and the standard output goes to "_out".
			int ret = StartProcess(a.GetString(0), a.GetString(1), out output);
			c.Add(VAR_RETURN, ret);
			c.Add(VAR_OUTPUT, output);
		}

		private static void _CMD(IArguments a, IVariableCollection c)
		{
			string output;
			// All arguments are joined with single spaces into one command line for cmd.exe.
			int ret = StartProcess("cmd.exe", "/c " + String.Join(" ", a.GetStrings()), out output);
			c.Add(VAR_RETURN, ret);
			c.Add(VAR_OUTPUT, output);
		}

		private void _OUTPUT(IArguments a, IVariableCollection c)
		{
			OnOutput(a.GetValue(0));
		}

		private void _INPUT(IArguments a, IVariableCollection c)
		{
			object value = null;
			OnInput(out value);
			c.Add(VAR_RETURN, value);
		}
				
		private void _RANDOM(IArguments a, IVariableCollection c)
		{
			int value;
			// Two arguments give a value from the first up to but not including the second. One
			// argument gives a value from 0 below that bound. No arguments give any non-negative
			// int.
			if (a.Count == 2)
				value = random.Next(a.GetInteger(0), a.GetInteger(1));
			else if (a.Count == 1)
				value = random.Next(a.GetInteger(0));
			else
				value = random.Next();
			c.Add(VAR_RETURN, value);
		}

		private static void _WAIT(IArguments a, IVariableCollection v)
		{
			// The argument is a number of milliseconds, and the current thread is blocked for that
			// time.
			System.Threading.Thread.Sleep(a.GetInteger(0));
		}
				
		#endregion
		#region Events

		/// <summary>
		/// Explicit accessors store handlers in private delegate fields, which the On methods above
		/// invoke directly.
		/// </summary>
		public event ScriptStatementEventHandler ExtendedCommand
		{
			add { extended_command += value; }
			remove { extended_command -= value; }
		}

		public event ScriptDataEventHandler Trace
		{
			add { trace += value; }
			remove { trace -= value; }
		}

		public event ScriptDataEventHandler Input
		{
			add { input += value; }
			remove { input -= value; }
		}

		public event ScriptDataEventHandler Output
		{
			add { output += value; }
			remove { output -= value; }
		}

		#endregion
	}
}
