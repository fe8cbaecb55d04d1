/*
 * A script element whose Command is serialized as an XML attribute and whose arguments are
 * serialized as Argument elements.
 */
using System;
using System.Xml.Serialization;

namespace Syvidex.Scripting
{
	[Serializable]
	public class ScriptStatement : ScriptElement
	{
		public ScriptStatement()
		{
			Arguments = new ScriptArgumentCollection();
		}

		[XmlAttribute]
		public string Command { get { return _id; } set { _id = value; } }

		[XmlArrayItem("Argument")]
		public ScriptArgumentCollection Arguments { get; set; }
	}
}
