/*
 * Shared scripting types: event delegates for line scripts, script data and statements, the kinds
 * of identifiers and arguments, and LineScriptMacro, which returns a string computed from its
 * sender and an IVariables set.
 */
namespace Syvidex.Scripting
{
	public delegate void LineScriptEventHandler(object sender, LineScriptEventArgs e);
	
	public enum LineScriptIdentifierType
	{
		None,
		
		Variable,
		
		Macro
	}

	public delegate string LineScriptMacro(object sender, IVariables p);

	public enum ScriptArgumentType
	{
		None,
		
		Variable,
		
		String,
		
		Number,
		
		List,
		
		Calculation
	}

	public delegate void ScriptDataEventHandler(object sender, ScriptDataEventArgs e);

	public delegate void ScriptStatementEventHandler(object sender, ScriptStatementEventArgs e);
}
