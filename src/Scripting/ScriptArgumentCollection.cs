/*
 * A serializable list of ScriptArgument items, used as ScriptStatement.Arguments.
 */
using System;
using System.Collections.Generic;

namespace Syvidex.Scripting
{
	[Serializable()]
	public class ScriptArgumentCollection : List<ScriptArgument>
	{
	}
}
