/*
 * Test the two scripting layers. LineScript expands $variables and @macros inside one line of
 * text. ActionScript compiles a line-based script into a CompiledScript, and ActionScriptEngine
 * runs that against a ScriptContext, raising events for trace, output, input and unknown commands.
 * The tests also cover VariableCollection, the case-insensitive typed store that results land in,
 * and AssemblyInformation, which exposes assembly attributes through the same IVariables
 * interface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Syvidex.Scripting;
using Xunit;

namespace Syvidex.Core.Tests
{
	public class ScriptingTests
	{
		[Fact]
		public void LineScriptVariablesAndMacros()
		{
			LineScript script = new LineScript(new Variable("name", "Ann"), new Variable("price", 2.5), new Variable("day", new DateTime(2024, 5, 6, 7, 8, 9)), new Variable("ok", true));
			script.AddStandardMacros();
			script.Macros.Add((sender, p) => p.GetString("x") + "!", "BANG", new[] { "x" });
			List<string> found = new List<string>();
			script.IdentifierFound += (sender, e) => found.Add(e.ToString());
			// A DateTime prints as fourteen digits, true prints as 1, and an unknown variable
			// expands to nothing.
			Assert.Equal("Ann 2.5 20240506070809 1 []", script.Parse("$name $price $day $ok [$missing]"));
			Assert.Equal("ANN|  x|hi!", script.Parse("@UPPER($name)|@PADLEFT(x;3)|@BANG(hi)"));
			Assert.Equal("7", script.Parse("@SET(n;7)@GET(N)"));
			// An unknown macro expands to nothing, so both spaces around it remain.
			Assert.Equal("a  b", script.Parse("a @NOPE(1) b"));
			Assert.Equal("#ERR#", script.Parse("@DIV(1;0)"));
			// SUBSTR counts from 1, so (ABCDEF;2;2) gives BC. A fourth argument of 1 counts from
			// the right: start 1 with length 2 gives EF, and start 2 with length 10 takes E and
			// everything left of it, clipped to ABCDE.
			Assert.Equal("BC|EF|CDEF|ABCDE", script.Parse("@SUBSTR(ABCDEF;2;2)|@SUBSTR(ABCDEF;1;2;1)|@SUBSTR(ABCDEF;3;10)|@SUBSTR(ABCDEF;2;10;1)"));
			Assert.Contains("Variable: NAME", found);
			// Identifier names are reported in upper case, and macros are reported with their
			// parameter names paired with the actual values.
			Assert.Contains("Macro: PADLEFT(value=x;length=3;)", found);
		}

		/// <summary>
		/// Lines starting with a colon declare a function and its parameter names. The expected log
		/// shows bodies run only when called: trace -1 appears once, at the end, when the last line
		/// calls G.
		/// </summary>
		private static string Source = string.Join("\n",
			":GREET name",
			"RETURN \"Hello $name\"",
			":G",
			"TRACE -1",
			"RETURN 1",
			"// main",
			"$x = 1",
			"$x = 2",
			"TRACE \"x=$X\"",
			"$g = GREET \"Bob\"",
			"OUTPUT $g",
			"$in = INPUT",
			"$d = DOUBLE $x",
			"$r = RANDOM 5 6",
			"$n = -5",
			"G");

		private static List<string> Run(CompiledScript compiled, ScriptContext context)
		{
			List<string> log = new List<string>();
			ActionScriptEngine engine = new ActionScriptEngine(compiled);
			engine.Trace += (s, e) => log.Add("trace " + e.Data);
			engine.Output += (s, e) => log.Add("output " + e.Data);
			// Input is answered with a fixed string so $in can be checked afterwards.
			engine.Input += (s, e) => e.Data = "typed";
			engine.ExtendedCommand += (s, e) =>
			{
				// Only DOUBLE is accepted. Any other name is reported invalid, which the engine
				// turns into a ScriptException, as ActionScriptErrors relies on.
				e.IsValidCommand = e.Command == "DOUBLE";
				e.ReturnValue = e.Arguments.GetDouble(0) * 2;
			};
			engine.Run(context);
			return log;
		}

		[Fact]
		public void ActionScriptCompilesAndRuns()
		{
			CompiledScript compiled = ActionScript.Compile(Source);
			ScriptContext context = new ScriptContext();
			// $X in the trace reads $x, so variable names ignore case; the x and n checks show
			// numbers are stored as doubles.
			Assert.Equal(new[] { "trace x=2", "output Hello Bob", "trace -1" }, Run(compiled, context));
			Assert.Equal(2.0, context.Variables.GetValue("x"));
			Assert.Equal("typed", context.Variables.GetString("in"));
			Assert.Equal(4, context.Variables.GetInteger("d"));
			// This relies on RANDOM 5 6 returning only 5, so the upper bound is excluded.
			Assert.Equal(5, context.Variables.GetInteger("r"));
			Assert.Equal(-5.0, context.Variables.GetValue("n"));

			// Round-tripping through XmlSerializer must give a script that behaves the same on a
			// fresh context.
			StringWriter xml = new StringWriter();
			new XmlSerializer(typeof(CompiledScript)).Serialize(xml, compiled);
			CompiledScript copy = (CompiledScript)new XmlSerializer(typeof(CompiledScript)).Deserialize(new StringReader(xml.ToString()));
			Assert.Equal(new[] { "trace x=2", "output Hello Bob", "trace -1" }, Run(copy, new ScriptContext()));
		}

		[Fact]
		public void ActionScriptErrors()
		{
			// The second line lacks its equals sign, and the error message names that line.
			ScriptException compile = Assert.Throws<ScriptException>(() => ActionScript.Compile("TRACE \"a\"\n$x 1"));
			Assert.Contains("[Line: 2]", compile.Message);
			ScriptException run = Assert.Throws<ScriptException>(() => Run(ActionScript.Compile("NOSUCH 1"), new ScriptContext()));
			Assert.Contains("Unknown extended command \"NOSUCH\"", run.Message);
			Assert.Throws<ScriptException>(() => new ActionScriptEngine(ActionScript.Compile("TRACE 1")).RunFunction("MISSING", null, new ScriptContext()));
		}

		[Fact]
		public void ActionScriptCommandsThroughCmd()
		{
			ScriptContext context = new ScriptContext();
			// CMD stores the command's output in $_out, while RUN also leaves the exit code in $_.
			// Inside a quoted argument a doubled quote stands for one quote. These commands start
			// real processes, so RUN needs sh to be available.
			new ActionScriptEngine(ActionScript.Compile(string.Join("\n",
				"$c = [ (2+3)*4 ]",
				"CMD \"echo hi\"",
				"$cmdout = $_out",
				"RUN \"sh\" \"-c \"\"echo ran; exit 3\"\"\""))).Run(context);
			// The brackets evaluate arithmetic: (2+3)*4 gives 20.
			Assert.Equal("20", context.Variables.GetString("c"));
			Assert.Equal("hi\n", context.Variables.GetString("cmdout"));
			Assert.Equal(3, context.Variables.GetInteger("_"));
			Assert.Equal("ran\n", context.Variables.GetString("_out"));
		}

		[Fact]
		public void VariableCollectionRules()
		{
			VariableCollection variables = new VariableCollection();
			variables.Add("Count", "12");
			variables.Add("Rate", "2.5");
			variables.Add("On", "yes");
			variables.Add("Day", "2024-05-06");
			variables["Typed"] = 5;
			variables["Flag"] = false;
			// Adding a name that differs only in case replaces the existing value, so the count
			// stays at six.
			variables.Add("count", "13");
			Assert.Equal(6, variables.Count);
			Assert.Equal(13, variables.GetInteger("COUNT"));
			Assert.Equal(2.5, variables.GetDouble("rate"));
			Assert.True(variables.GetBoolean("on"));
			Assert.Equal(new DateTime(2024, 5, 6), variables.GetDateTime("day"));
			Assert.Equal(5, variables.GetInteger("typed"));
			Assert.Equal(TypeCode.Int32, variables.GetItem("typed").ValueType);
			Assert.False(variables.GetBoolean("Flag"));
			// Missing names give empty, zero, false or DateTime.MinValue, while the indexer gives
			// null.
			Assert.Equal("", variables.GetString("x"));
			Assert.Equal(0, variables.GetInteger("x"));
			Assert.False(variables.GetBoolean("x"));
			Assert.Equal(DateTime.MinValue, variables.GetDateTime("x"));
			Assert.Null(variables["x"]);
			variables.Remove("COUNT");
			Assert.False(variables.Contains("Count"));
			// GetNames keeps insertion order after a removal.
			Assert.Equal(new[] { "Rate", "On", "Day", "Typed", "Flag" }, variables.GetNames());
			// Parse accepts both bare CR and CRLF line ends and ignores the trailing empty line.
			Assert.Equal("Rate=2.5|On=yes", VariableCollection.Parse("Rate=2.5\rOn=yes\r\n").ToString("|"));
		}

		[Fact]
		public void AssemblyInformationValues()
		{
			// The attributes are read from the test assembly itself, so these values follow its
			// build settings.
			IVariables values = new AssemblyInformation(typeof(ScriptingTests).Assembly).GetValues();
			Assert.Equal("Syvidex.Core.Tests", values.GetString("Title"));
			Assert.Equal("1.0.0.0", values.GetString("FileVersion"));
			Assert.Equal("1.0.0.0", values.GetString("Version"));
		}
	}
}
