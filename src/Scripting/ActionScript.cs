/*
 * Compiles script text line by line into a CompiledScript of named functions. Each line is
 * consumed by a ScriptParser until it is empty, so several ';'-terminated elements can share a
 * line. A ':' line starts a named function that receives the elements after it, and a RETURN
 * statement ends it; elements with no open function go to the unnamed main function. Any error is
 * rethrown as a ScriptException carrying the current line.
 */
using System;
using System.Collections.Generic;

namespace Syvidex.Scripting
{
	public static class ActionScript
	{
		public static readonly string ID_RETURN = "RETURN";
		public static readonly string ID_TRACE = "TRACE";
		public static readonly string ID_SET = "SET";
		public static readonly string ID_RUN = "RUN";
		public static readonly string ID_CMD = "CMD";
		public static readonly string ID_COMMENT = "//";
		public static readonly string ID_FUNCTION = ":";
		public static readonly string ID_STOP = ";";
		public static readonly string ID_TEST = "?";
		public static readonly string ID_STRING = "\"";
		public static readonly string ID_VARIABLE = "$";
		public static readonly string ID_LIST_START = "{";
		public static readonly string ID_LIST_STOP = "}";
		public static readonly string ID_CALCULATE_START = "[";
		public static readonly string ID_CALCULATE_STOP = "]";

		#region Compile
		public static CompiledScript Compile(string source)
		{
			return Compile(Function.SplitLines(source));
		}
		public static CompiledScript Compile(string[] source)
		{
			CompiledScript result = new CompiledScript();
			CurrentFunction currentfunc = new CurrentFunction(result.Functions);
			int line = -1;
			try
			{
				for (line = 1; line <= source.Length; line++)
				{
					ScriptParser current = new ScriptParser(source[line - 1]);
					// Blank lines and lines beginning with "//" are skipped.
					if (current.Length == 0 || current.StartsWith(ID_COMMENT)) continue;
					while (current.Length > 0)
					{
						#region Handle functions
						if (current.StartsWith(ID_FUNCTION))
						{
							if (current.Length == 1)
								throw new ScriptException("Function name expected.", line);
							ScriptFunction func = ParseFunction(current);
							func.ScriptLine = line;
							currentfunc.AddFunction(func);
						}
						#endregion
						#region Handle variable assigments
						else if (current.StartsWith(ID_VARIABLE))
						{
							if (current.Length == 1)
								throw new ScriptException("Variable name expected.", line);
							ScriptAssigment assignment = ParseAssignment(current);
							assignment.ScriptLine = line;
							if (current.Length == 0)
								throw new ScriptException("Statement expected.", line);
							// When IsLetter_ holds, the value is parsed as a command call;
							// otherwise it becomes a bare argument list with a null command, as in
							// "$x = 5".
							if (current.IsLetter_)
								assignment.Statement = ParseStatement(current);
							else
								assignment.Statement = new ScriptStatement() { Command = null, Arguments = ParseArguments(current) };
							currentfunc.AddElement(assignment, line);
						}
						#endregion
						#region Handle test statements
						else if (current.StartsWith(ID_TEST))
						{
							// The rest of the line after "?" is dropped, so no element is added.
							current.Clear();
						}
						#endregion
						#region Assume it is a statement
						else
						{
							ScriptStatement stmt = ParseStatement(current);
							stmt.ScriptLine = line;
							currentfunc.AddElement(stmt, line);
							// After RETURN, the next element reopens the main function instead of
							// continuing the current one.
							if (stmt.Command == ID_RETURN)
								currentfunc.SetNull();
						}
						#endregion
					}
				}
			}
			catch (Exception ex)
			{
				// Inner errors, including the ScriptExceptions that ParseAssignment raises with
				// line -1, are rewrapped here with the real line number.
				throw new ScriptException(ex.Message, line, ex);
			}
			return result;
		}
		private static ScriptFunction ParseFunction(ScriptParser line)
		{
			line.Remove(1);
			ScriptFunction func = new ScriptFunction();
			// Function names are upper-cased, and the words after the name up to ";" or the end of
			// the line become argument names.
			func.Name = line.GetWord().ToUpper();
			while (line.Length > 0)
			{
				if (line.StartsWith(ID_STOP))
				{
					line.Remove(1);
					line.Trim();
					break;
				}
				func.Arguments.Add(line.GetWord());
			}
			return func;
		}
		private static ScriptAssigment ParseAssignment(ScriptParser line)
		{
			line.Remove(1);
			ScriptAssigment result = new ScriptAssigment();
			result.VariableName = line.GetWord();
			if (line.StartsWith("="))
			{
				line.Remove(1);
				line.Trim();
			}
			else
				throw new ScriptException("Assignment operator (=) expected.", -1);
			return result;
		}
		private static ScriptStatement ParseStatement(ScriptParser line)
		{
			ScriptStatement result = new ScriptStatement();
			result.Command = line.GetWord().ToUpper();
			result.Arguments = ParseArguments(line);
			return result;
		}
		private static ScriptArgumentCollection ParseArguments(ScriptParser line)
		{
			ScriptArgumentCollection result = new ScriptArgumentCollection();
			while (line.Length > 0)
			{
				// ";" ends one element's arguments, so the outer loop can parse the next element
				// on the same line.
				if (line.StartsWith(ID_STOP))
				{
					line.Remove(1);
					line.Trim();
					break;
				}
				ScriptArgument arg;
				// The first character picks the kind: a quote for a string, "{" for list text up
				// to "}", "[" for calculation text up to "]", "$" for a variable name, or else a
				// number; anything else throws.
				if (line.StartsWith(ID_STRING))
					arg = new ScriptArgument(ScriptArgumentType.String, line.GetQuotedText(ID_STRING[0]));
				else if (line.StartsWith(ID_LIST_START))
				{
					line.Remove(1);
					arg = new ScriptArgument(ScriptArgumentType.List, line.GetText(ID_LIST_STOP[0]));
				}
				else if (line.StartsWith(ID_CALCULATE_START))
				{
					line.Remove(1);
					arg = new ScriptArgument(ScriptArgumentType.Calculation, line.GetText(ID_CALCULATE_STOP[0]));
				}
				else if (line.StartsWith(ID_VARIABLE))
				{
					line.Remove(1);
					arg = new ScriptArgument(ScriptArgumentType.Variable, line.GetWord());
				}
				else if (line.IsNumber_)
					arg = new ScriptArgument(ScriptArgumentType.Number, line.GetNumber().ToString());
				else
					throw new Exception("Identifier was not expected.");
				result.Add(arg);
			}
			return result;
		}

		/// <summary>
		/// Tracks which function receives new elements during one Compile call.
		/// </summary>
		private class CurrentFunction
		{
			private ScriptFunctionCollection functions;
			private ScriptFunction current = null;
			public CurrentFunction(ScriptFunctionCollection functions)
			{
				this.functions= functions;
			}
			public void AddElement(ScriptElement element, int scriptline)
			{
				// The main function is fetched or created only when an element arrives with no
				// open function, and its ScriptLine is set to that element's line each time this
				// happens.
				if(current == null)
				{
					current = functions.GetMainFunction();
					current.ScriptLine = scriptline;
				}
				current.Elements.Add(element);
			}
			public void AddFunction(ScriptFunction function)
			{
				functions.Add(function);
				current = function;
			}
			public void SetNull()
			{
				current = null;
			}
		}
		#endregion
	}
}
