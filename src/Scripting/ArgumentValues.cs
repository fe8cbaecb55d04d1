/*
 * Holds a statement's evaluated arguments as a list of objects and provides tolerant typed
 * getters. An index outside the list reads as null, and null reads as an empty string before any
 * conversion. The numeric, boolean and date getters convert that string with the shared Function
 * parsers, so GetInteger(5) on a two-item list parses an empty string.
 */
using System;
using System.Collections.Generic;

namespace Syvidex.Scripting
{
	public class ArgumentValues : List<object>, IArguments
	{
		#region Methods

		public object GetValue(int index)
		{
			// Negative and past-the-end indexes return null instead of throwing, so optional
			// arguments can be read without checking Count.
			if ((index > -1) && (index < Count))
				return this[index];
			else
				return null;
		}

		public string GetString(int index)
		{
			object value = GetValue(index);
			if (value == null)
				return String.Empty;

			return value.ToString();
		}

		public string[] GetStrings()
		{
			List<string> values = new List<string>();
			foreach (object value in this)
				values.Add((value == null) ? String.Empty : value.ToString());
			return values.ToArray();
		}

		public int GetInteger(int index)
		{
			return Function.ParseInteger(GetString(index));
		}

		public double GetDouble(int index)
		{
			return Function.ParseDouble(GetString(index));
		}

		public bool GetBoolean(int index)
		{
			return Function.ParseBoolean(GetString(index));
		}

		public DateTime GetDateTime(int index)
		{
			return Function.ParseDateTime(GetString(index));
		}
		
		#endregion
		#region Interface IArguments

		/// <summary>
		/// The explicit interface method forwards to List&lt;object&gt;.ToArray.
		/// </summary>
		object[] IArguments.ToArray()
		{
			return this.ToArray();
		}

		#endregion		
	}
}
