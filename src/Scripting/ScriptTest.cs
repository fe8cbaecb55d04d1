/*
 * Holds one element for the true case and one for the false.
 */
using System;

namespace Syvidex.Scripting
{
	[Serializable]
	public class ScriptTest : ScriptElement
	{
		public ScriptElement TrueElement { get; set; }
		public ScriptElement FalseElement { get; set; }
	}
}
