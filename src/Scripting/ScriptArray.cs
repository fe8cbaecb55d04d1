/*
 * A list of strings whose ToString renders the items in braces separated by commas, so the list a,
 * b shows as "{a,b}".
 */
using System;
using System.Collections.Generic;

namespace Syvidex.Scripting
{
	public class ScriptArray : List<string>
	{
		#region Methods

		public override string ToString()
		{
			return "{" + String.Join(",", this.ToArray()) + "}";
		}

		#endregion		
	}
}
