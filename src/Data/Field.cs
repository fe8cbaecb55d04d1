/*
 * Holds a field value as a string, converts it on demand to int, double, bool and DateTime, and
 * tracks a null flag beside it. The getters swallow parse failures and return a default, and
 * doubles always use '.' as the decimal separator.
 */
using System;
using System.Globalization;

namespace Syvidex.Data
{
	public class Field : FieldDefinition, IField
	{
		private string value;
		private bool isnull;
		protected NumberFormatInfo NumberFormatInfo;

		public Field(string name, string value, DataType datatype) : base(name, datatype)
		{
			this.value = value;
			// A null or empty initial value starts out null, but the Value setter clears the flag
			// even for an empty string.
			isnull = string.IsNullOrEmpty(value);
			NumberFormatInfo = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
			NumberFormatInfo.NumberDecimalSeparator = ".";
		}
		public Field(string name) : this(name, string.Empty, DataType.None) { }
		public Field(string name, string value) : this(name, value, DataType.None) { }
		public Field(string name, DataType datatype) : this(name, string.Empty, datatype) { }
		public Field(FieldDefinition definition) : this(definition.Name, string.Empty, definition.DataType) { }
		public Field(IFieldDefinition definition) : this(definition.Name, string.Empty, definition.DataType) { }
		public Field() : this(string.Empty, string.Empty, DataType.None) { }

		#region IField Members
		public string Value
		{
			get { return value; }
			set { this.value = value; isnull = false; }
		}
		public string StringValue
		{
			get { return Value; }
			set { Value = value; }
		}
		public int Int32Value
		{
			// Any failure, including a null Value, returns 0 instead of throwing.
			get { try { return int.Parse(Value.Trim()); } catch { return 0; } }
			set { Value = value.ToString(); }
		}
		public double DoubleValue
		{
			get { try { return double.Parse(Value.Trim(), NumberFormatInfo); } catch {return 0.0; } }
			set { Value = value.ToString(NumberFormatInfo); }
		}
		public bool BooleanValue
		{
			// True only for integers above zero: "2" is true, while "-1" and "abc" are false.
			get { return Int32Value > 0; }
			set { Value = value ? "1" : "0"; }
		}
		public DateTime DateTimeValue
		{
			set { Value = value.ToString("yyyyMMddHHmmss"); }
			get
			{
				string s = Value.Trim();
				try
				{
					// An 8-character value is read as yyyyMMdd and a 14-character one as
					// yyyyMMddHHmmss; other lengths go to DateTime.Parse with the current culture,
					// and any failure returns DateTime.MinValue.
					if (s.Length == 8)
						return new DateTime(
							int.Parse(s.Substring(0, 4)),
							int.Parse(s.Substring(4, 2)),
							int.Parse(s.Substring(6, 2)));
					else if (s.Length == 14)
						return new DateTime(
							int.Parse(s.Substring(0, 4)),
							int.Parse(s.Substring(4, 2)),
							int.Parse(s.Substring(6, 2)),
							int.Parse(s.Substring(8, 2)),
							int.Parse(s.Substring(10, 2)),
							int.Parse(s.Substring(12, 2)));
					return DateTime.Parse(s);
				}
				catch
				{ return new DateTime(0L); }
			}
		}
		public bool IsNull
		{
			get { return isnull; }
			set { isnull = value; }
		}
		#endregion
	}
}
