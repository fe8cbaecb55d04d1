/*
 * A named function with argument names and an ordered element list; the name lives in the base
 * _id, and the empty name marks the main function.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Syvidex.Scripting
{
	[Serializable]
	public class ScriptFunction : ScriptElement
	{
		public ScriptFunction()
		{
			Arguments = new List<string>();
			Elements = new List<ScriptElement>();
		}

		[XmlAttribute]
		public string Name { get { return _id; } set { _id = value; } }

		[XmlArrayItem("Argument")]
		public List<string> Arguments { get; set; }

		[XmlArrayItem("Element")]
		public List<ScriptElement> Elements { get; set; }
	}
}
