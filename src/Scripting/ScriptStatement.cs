namespace Syvidex.Scripting
{
	public delegate void ScriptStatementEventHandler(object sender, ScriptStatementEventArgs e);
}
