/*
 * Wraps a single DataRow and reads its cells by column name as typed values. Each typed getter
 * switches on the runtime type name of the cell. A database null becomes a default: false, a
 * zero-tick DateTime, 0, or an empty string. Types that a getter does not list throw
 * InvalidCastException, so an Int64 cell makes GetInteger throw. The numeric getters also parse
 * string cells and fall back to zero when parsing fails. Enumerating the reader yields the column
 * names of the row's table, and each Read* member forwards to the matching Get* member.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Syvidex.Data
{
	public class DataRowReader : IVariables, IEnumerable
	{
		/// <summary>
		/// Placeholders: {0} is the column name, {1} the actual runtime type name of the cell, {2}
		/// the requested target type.
		/// </summary>
		private static readonly string converterrormsg = "The column {0} ({1}) cannot be converted to {2}.";

		DataRow row;

		public DataRowReader(DataRow row)
		{
			// Rejecting null here lets every other member dereference row without a check.
			if (row == null) throw new ArgumentNullException("row");
			this.row = row;
		}

		[Obsolete("Use DataRowReader.GetString(String)")]
		public string ReadString(string columnname)
		{
			return this.GetString(columnname);
		}

		[Obsolete("Use DataRowReader.GetInteger(String)")]
		public int ReadInt32(string columnname)
		{
			return this.GetInteger(columnname);
		}

		[Obsolete("Use DataRowReader.GetDouble(String)")]
		public double ReadDouble(string columnname)
		{
			return this.GetDouble(columnname);
		}

		[Obsolete("Use DataRowReader.GetBoolean(String)")]
		public bool ReadBoolean(string columnname)
		{
			return this.GetBoolean(columnname);
		}

		[Obsolete("Use DataRowReader.GetDateTime(String)")]
		public DateTime ReadDateTime(string columnname)
		{
			return this.GetDateTime(columnname);
		}

		public bool IsNull(string name)
		{
			// Any exception from the lookup, such as one for a column the table lacks, is reported
			// as null. The typed getters would throw for that same name instead.
			try
			{
				return row.IsNull(name);
			}
			catch
			{
				return true;
			}
		}

		public bool Contains(string name)
		{
			return row.Table.Columns.Contains(name);

		}

		public int Count
		{
			get
			{
				return row.Table.Columns.Count;
			}
		}

		public string[] GetNames()
		{
			List<string> result = new List<string>();

			foreach (DataColumn c in row.Table.Columns)
				result.Add(c.ColumnName);

			return result.ToArray();
		}

		public bool GetBoolean(string name)
		{
			// A database null is stored as DBNull.Value, so its type name is "System.DBNull",
			// which the second case matches.
			string typename = row[name].GetType().ToString();
			switch (typename)
			{
				case "System.Boolean":
					return (bool)row[name];
				case "System.DBNull":
					return false;

				default:
					throw new InvalidCastException(string.Format(converterrormsg, name, typename, "System.Boolean"));
			}
		}

		public DateTime GetDateTime(string name)
		{
			string typename = row[name].GetType().ToString();
			switch (typename)
			{
				case "System.DateTime":
					return (DateTime)row[name];
				case "System.DBNull":
					// Zero ticks is DateTime.MinValue, 0001-01-01 00:00.
					return new DateTime(0);

				default:
					throw new InvalidCastException(string.Format(converterrormsg, name, typename, "System.DateTime"));
			}
		}

		public double GetDouble(string name)
		{
			string typename = row[name].GetType().ToString();
			switch (typename)
			{
				case "System.Double":
					return (double)row[name];
				case "System.DBNull":
					return 0.0;
				case "System.String":
					try
					{
						// The trimmed text is parsed with the current culture: " 3.5 " gives 3.5,
						// and "abc" lands in the catch and gives 0.0.
						return Convert.ToDouble(row[name].ToString().Trim());
					}
					catch
					{
						return 0.0;
					}
				default:
					throw new InvalidCastException(string.Format(converterrormsg, name, typename, "System.Double"));
			}
		}

		public int GetInteger(string name)
		{
			string typename = row[name].GetType().ToString();
			switch (typename)
			{
				case "System.Int32":
					return (int)row[name];
				case "System.Byte":
					// Byte cells widen to int, so 200 stays 200.
					return (byte)row[name];
				case "System.DBNull":
					return 0;
				case "System.String":
					try
					{
						// "42 " gives 42. "4.2" and values beyond the Int32 range fail to parse
						// and give 0.
						return Convert.ToInt32(row[name].ToString().Trim());
					}
					catch
					{
						return 0;
					}
				default:
					throw new InvalidCastException(string.Format(converterrormsg, name, typename, "System.Int32"));
			}
		}

		public string GetString(string name)
		{
			string typename = row[name].GetType().ToString();
			switch (typename)
			{
				case "System.String":
					return (string)row[name];
				case "System.DBNull":
					return "";

				default:
					throw new InvalidCastException(string.Format(converterrormsg, name, typename, "System.String"));
			}
		}

		public object GetValue(string name)
		{
			// Returns the raw cell without conversion, including DBNull.Value for nulls.
			return row[name];
		}

		public IEnumerator GetEnumerator()
		{
			// Enumerates a fresh array of names, so changes to the columns during enumeration do
			// not affect it.
			return GetNames().GetEnumerator();
		}
	}
}
