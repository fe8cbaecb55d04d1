/*
 * Pairs a variable name, stored in the base _id so that ToString shows it, with a statement.
 */
using System;
using System.Xml.Serialization;

namespace Syvidex.Scripting
{
	[Serializable]
	public class ScriptAssigment : ScriptElement
	{
		[XmlAttribute]
		public string VariableName { get { return _id; } set { _id = value; } }
		public ScriptStatement Statement { get; set; }
	}
}
