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
}
