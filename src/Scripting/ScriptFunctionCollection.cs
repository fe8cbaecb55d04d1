/*
 * A list of functions looked up by name, ignoring case, where the unnamed entry serves as the main
 * function.
 */
using System;
using System.Collections.Generic;

namespace Syvidex.Scripting
{
	[Serializable]
	public class ScriptFunctionCollection : List<ScriptFunction>
	{
		#region IndexOf
		private int IndexOf(string name)
		{
			for (int i = 0; i < Count; i++)
				if (this[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
					return i;
			return -1;
		}
		public bool Contains(string name)
		{
			return IndexOf(name) > -1;
		}
		#endregion
		#region Add
		/// <summary>
		/// Duplicate names throw. Because this method hides List.Add, calls made through a
		/// List&lt;ScriptFunction&gt; reference skip the check.
		/// </summary>
		public new void Add(ScriptFunction item)
		{
			if (Contains(item.Name))
				throw new Exception(string.Format("Function \"{0}\" is already defined.", item.Name));
			base.Add(item);
		}
		#endregion
		#region Get functions
		/// <summary>
		/// Returns the function with the empty name, adding one on first use.
		/// </summary>
		public ScriptFunction GetMainFunction()
		{
			int index = IndexOf(string.Empty);
			if (index > -1)
				return this[index];
			else
			{
				ScriptFunction func = new ScriptFunction();
				func.Name = string.Empty;
				Add(func);
				return func;
			}
		}
		public ScriptFunction GetFunction(string name)
		{
			int index = IndexOf(name);
			if (index > -1)
				return this[index];
			else
				return null;
		}
		#endregion
	}
}
