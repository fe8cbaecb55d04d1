/*
 * Holds a script's functions; XML serialization writes each one as a Function element.
 */
using System;
using System.Xml.Serialization;

namespace Syvidex.Scripting
{
	[Serializable]
	public class CompiledScript
	{
		public CompiledScript()
		{
			Functions = new ScriptFunctionCollection();
		}
		[XmlArrayItem("Function")]
		public ScriptFunctionCollection Functions { get; set; }
	}
}
