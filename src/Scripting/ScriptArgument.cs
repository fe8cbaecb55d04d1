/*
 * Holds one parsed argument; XML serialization writes its kind as an attribute and its value as
 * element text.
 */
using System;
using System.Xml.Serialization;

namespace Syvidex.Scripting
{
	[Serializable]
	public class ScriptArgument
	{
		public ScriptArgument()
		{
		}
		public ScriptArgument(ScriptArgumentType type, string value)
		{
			Type = type;
			Value = value;
		}

		[XmlAttribute]
		public ScriptArgumentType Type { get; set; }
		[XmlText]
		public string Value { get; set; }
	}
}
