/*
 * Base of the script elements: XmlInclude lets XmlSerializer write derived types in element lists,
 * and ScriptLine is internal, so XmlSerializer skips it.
 */
using System;
using System.Xml.Serialization;

namespace Syvidex.Scripting
{
	[Serializable]
	[XmlInclude(typeof(ScriptAssigment))]
	[XmlInclude(typeof(ScriptStatement))]
	[XmlInclude(typeof(ScriptTest))]
	public class ScriptElement
	{
		protected string _id;

		#region ToString
		public override string ToString()
		{
			return GetType().Name + "(" + _id + ")";
		}
		#endregion
		#region ScriptLine
		internal int ScriptLine { get; set; }
		#endregion
	}
}
