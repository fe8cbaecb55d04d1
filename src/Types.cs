/*
 * Root-namespace constants and contracts: character constants, flags selecting the parts of a
 * compressed date-time string, a localisation interface for controls and named texts, and a
 * named-variable model. IVariables reads values by name, IVariableCollection adds and removes
 * them, and IVariable holds one named, typed value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Syvidex
{
	public static class Const
	{
		/// <summary>
		/// Code points: space 0x20, tab 0x09, line feed 0x0A, carriage return 0x0D.
		/// </summary>
		public const char Space='\x0020';
	
		public const char Tab='\x0009';
	
		public const char Line='\x000A';
	
		public const char Return='\x000D';
	}
	
	public static class StringConstants
	{
		public const char SingleQuote='\'';
		
		public const char DoubleQuote='\"';
		
		/// <summary>
		/// Fixed CR LF, independent of Environment.NewLine.
		/// </summary>
		public const string NewLine="\r\n";
	}
	
	[Flags]
	public enum CompressedDateTimeStringFormat : byte
	{
		DatePart=0x01,
		TimePart=0x02,
		TimeFractionPart=0x04,
		/// <summary>
		/// Normal is 0x03 (date and time), and Full adds fractions for 0x07.
		/// </summary>
		Normal=DatePart|TimePart,
		Full=DatePart|TimePart|TimeFractionPart
	}

	public interface ILanguage
	{
		void AssignTo(Control control);
		void GetText(Control control);
		string GetText(string name, string defaultvalue);
		string GetText(string name);
		string this[string name] { get; }
	}
	
	public interface IVariables : IEnumerable
	{
		bool Contains(string name);
		int Count { get; }
		string[] GetNames();
		bool GetBoolean(string name);
		DateTime GetDateTime(string name);
		double GetDouble(string name);
		int GetInteger(string name);
		string GetString(string name);
		object GetValue(string name);
	}
	
	public interface IVariableDefinition
	{
		string Name { get; }
		TypeCode ValueType { get; }
	}
	
	public interface IVariable : IVariableDefinition
	{
		bool IsNull { get; }
		object Value { get; set; }
		string StringValue { get; set; }
		int IntegerValue { get; set; }
		bool BooleanValue { get; set; }
		double DoubleValue { get; set; }
        DateTime DateTimeValue { get; set; }
	}
	
	/// <summary>
	/// Adds Add and Remove to the read-only variable lookup.
	/// </summary>
	public interface IVariableCollection : IVariables
	{
		void Add(string name, object value);
		void Remove(string name);
	}
}
