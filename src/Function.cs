/*
 * Provides static helpers for quoting and tokenizing strings, tolerant parsing of numbers, dates
 * and booleans, wildcard matching, checksums and hashing, and week numbering. Several methods take
 * a string by ref and remove the part they return, so repeated calls walk through the input from
 * left to right. Each parse family follows one pattern: a bool overload that either throws or
 * returns a zero value, a default-value overload that calls the throwing form and catches, and a
 * plain overload. The only stored state is two read-only statics, one of them the decimal
 * separator read once from the current culture.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;

namespace Syvidex
{
	public static class Function
	{
		/// <summary>
		/// Wraps the value in the quote character and doubles each embedded quote, so Quote("it's",
		/// '\'') gives 'it''s'. A null value becomes an empty pair of quotes.
		/// </summary>
		public static string Quote(string value, char quote)
		{
			if (value == null)
				value = String.Empty;
			StringBuilder sb = new StringBuilder();
			foreach (char c in value)
			{
				if (c == quote)
					sb.Append(quote.ToString() + quote.ToString());
				else
					sb.Append(c);
			}
			sb.Insert(0, quote.ToString());
			sb.Append(quote);
			return sb.ToString();
		}
		/// <summary>
		/// Reads one quoted token from the start of value, turns doubled quotes back into single
		/// ones, and leaves only the text after the closing quote in value. For 'a''b' rest it
		/// returns a'b and leaves " rest". If the closing quote is the last character, the loop
		/// runs to the end and value becomes empty. Input that does not start with the quote
		/// returns empty and leaves value unchanged.
		/// </summary>
		public static string UnQuote(ref string value, char quote)
		{
			if (String.IsNullOrEmpty(value) || value[0] != quote)
				return String.Empty;
			StringBuilder sb = new StringBuilder();
			int quotePos = 1;
			for (; quotePos < value.Length; quotePos++)
			{
				if (value[quotePos] == quote)
				{
					if (quotePos + 1 < value.Length)
					{
						quotePos++;
						if (value[quotePos] == quote)
							sb.Append(quote);
						else
							break;
					}
				}
				else
					sb.Append(value[quotePos]);
			}
			value = value.Remove(0, quotePos);
			return sb.ToString();
		}
		public static string SingleQuote(string value)
		{
			return Quote(value, '\'');
		}
		public static string DoubleQuote(string value)
		{
			return Quote(value, '"');
		}
		public static string CutString(string value, int length)
		{
			if (value == null)
				return String.Empty;
			if (value.Length > length)
				return value.Substring(0, length);
			else
				return value;
		}
		/// <summary>
		/// The ushort sum wraps around on overflow, and (Byte)c keeps only the low 8 bits of each
		/// char. For "AB", 'A' gives 65, then 'B' adds 66 + (65 &lt;&lt; 4) = 1106, so the sum is
		/// 1171.
		/// </summary>
		public static ushort GetStringCheckSum(string data)
		{
			//Make sure the data is valid
			if (String.IsNullOrEmpty(data))
			{
				return 0;
			}
			//Total up the values of each char, along with a shift to add a little more variation
			UInt16 sum = 0;
			foreach (Char c in data)
			{
				//Add the char value and the sum shifted left by 4 bits
				sum += (UInt16)(((Byte)c + (sum << 4)));
			}
			return sum;
		}
		[Obsolete("Use Syvidex.Function.ParseInteger(String,Int32)")]
		public static int ConvertToInt32(string value, int defaultvalue)
		{
			return ParseInteger(value, defaultvalue);
		}
		public static string EncodeCompressedDateTimeString(DateTime value)
		{
			return EncodeCompressedDateTimeString(value, CompressedDateTimeStringFormat.Normal);
		}
		/// <summary>
		/// Each flag set in format adds its pattern, and the patterns always join in date, time,
		/// fraction order. DecodeCompressedDateTimeString reads back the 8, 14 and 17 character
		/// results.
		/// </summary>
		public static string EncodeCompressedDateTimeString(DateTime value, CompressedDateTimeStringFormat format)
		{
			string mask = String.Empty;
			if ((format & CompressedDateTimeStringFormat.DatePart) > 0)
				mask += "yyyyMMdd";
			if ((format & CompressedDateTimeStringFormat.TimePart) > 0)
				mask += "HHmmss";
			if ((format & CompressedDateTimeStringFormat.TimeFractionPart) > 0)
				mask += "fff";
			return value.ToString(mask);
		}
		public static DateTime DecodeCompressedDateTimeString(string value)
		{
			// Only lengths produced by the encoder are accepted. Fields missing from shorter
			// strings stay 0, so an 8-character string decodes to midnight.
			if (value.Length == 8 || value.Length == 14 || value.Length == 17)
			{
				int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0, millisec = 0;
				if (value.Length >= 8)
				{
					year = Convert.ToInt32(value.Substring(0, 4));
					month = Convert.ToInt32(value.Substring(4, 2));
					day = Convert.ToInt32(value.Substring(6, 2));
				}
				if (value.Length >= 14)
				{
					hour = Convert.ToInt32(value.Substring(8, 2));
					minute = Convert.ToInt32(value.Substring(10, 2));
					second = Convert.ToInt32(value.Substring(12, 2));
				}
				if (value.Length == 17)
				{
					millisec = Convert.ToInt32(value.Substring(14, 3));
				}
				return new DateTime(year, month, day, hour, minute, second, millisec);
			}
			else
				throw new ArgumentException("Invalid compressed DateTime string.", "value");
		}
		/// <summary>
		/// Try to parse a date string on any of these formats:
		/// "yyyy.MM.dd"
		/// "yyyy-MM-dd"
		/// "dd.MM.yyyy"
		/// "dd/MM/yyyy"
		/// "dd.MM.yy"
		/// "dd/MM/yy"
		/// If format is invalid, the current date and time is returned.
		/// 
		/// </summary>
		/// <param name="value">A date string</param>
		/// <returns>A DateTime</returns>
		[Obsolete("Use Function.ParseDateTime(String) [XY-2010.05.04]")]
		public static DateTime ParseDateString(String value)
		{
			return ParseDateTime(value, DateTime.Now);
		}
		/// <summary>
		/// First tries Convert.ToDateTime with the current culture. If that fails, '/' and '-'
		/// become '.' and the parts are read as day.month.year, with any missing part taken from
		/// today, so "5.3" means the 5th of March this year. A null value, or input that still
		/// fails, either throws or gives DateTime.MinValue.
		/// </summary>
		public static DateTime ParseDateTime(string value, bool throwException)
		{
			if (value == null)
			{
				if (throwException)
					throw new ArgumentException("The value is null.");
				else
					return DateTime.MinValue;
			}
			value = value.Trim();
			try
			{
				return Convert.ToDateTime(value);
			}
			catch
			{
			}
			try
			{
				value = value.Replace('/', '.').Replace('-', '.');
				DateTime dt = System.DateTime.Now.Date;
				int day = dt.Day;
				int month = dt.Month;
				int year = dt.Year;
				string[] parts = value.Split('.');
				if (parts.Length > 0)
					day = Convert.ToInt32(parts[0]);
				if (parts.Length > 1)
					month = Convert.ToInt32(parts[1]);
				if (parts.Length > 2)
				{
					year = Convert.ToInt32(parts[2]);
					// Correct year to full value if below 100
					if (year < 100)
						year += 2000;
				}
				return new DateTime(year, month, day);
			}
			catch
			{
				if (throwException)
					throw;
				else
					return DateTime.MinValue;
			}
		}
		public static DateTime ParseDateTime(string value, DateTime defaultValue)
		{
			try
			{
				return ParseDateTime(value, true);
			}
			catch
			{
				return defaultValue;
			}
		}
		public static DateTime ParseDateTime(string value)
		{
			return ParseDateTime(value, false);
		}
		/// <summary>
		/// Captured once when the class is initialized, so later culture changes on the thread do
		/// not affect ParseDouble.
		/// </summary>
		static readonly string DECIMALSEPARATOR = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
		public static double ParseDouble(string value, bool throwException)
		{
			if (value == null)
			{
				if (throwException)
					throw new ArgumentException("The value is null.");
				else
					return 0.0;
			}
			// Both '.' and ',' are mapped to the culture's separator before conversion, so "1,5"
			// and "1.5" parse alike. Spaces are dropped, so "1 000" gives 1000.
			value = value.Trim()
				.Replace(".", DECIMALSEPARATOR)
				.Replace(",", DECIMALSEPARATOR)
				.Replace(" ", String.Empty);
			try
			{
				return Convert.ToDouble(value);
			}
			catch
			{
				if (throwException)
					throw;
				else
					return 0.0;
			}
		}
		public static double ParseDouble(String value, double defaultvalue)
		{
			try
			{
				return ParseDouble(value, true);
			}
			catch
			{
				return defaultvalue;
			}
		}
		public static double ParseDouble(String value)
		{
			return ParseDouble(value, 0);
		}
		public static int ParseInteger(String value, int defaultvalue)
		{
			try
			{
				// A null value makes Trim throw, and the catch then returns the default.
				return Convert.ToInt32(value.Trim());
			}
			catch
			{
				return defaultvalue;
			}
		}
		public static int ParseInteger(String value)
		{
			return ParseInteger(value, 0);
		}
		public static bool ParseBoolean(string value)
		{
			if (value == null)
				return false;
			switch (value.Trim().ToUpper())
			{
				case "TRUE":
				case "1":
				case "YES":
					return true;
				case "FALSE":
				case "0":
				case "NO":
					return false;
				default:
					// Any other text counts as true only if it parses as a positive integer;
					// unparsable text gives 0 and so false.
					return ParseInteger(value) > 0;
			}
		}
		public static string ComputeMD5(string value)
		{
			// The string is hashed as its UTF-16 (Encoding.Unicode) bytes and returned as 32
			// lowercase hex digits without dashes.
			using (MD5 provider = new MD5CryptoServiceProvider())
				return BitConverter.ToString(provider.ComputeHash(System.Text.Encoding.Unicode.GetBytes(value))).Replace("-", "").ToLower();
		}
		/// <summary>
		/// Recursive wildcard match in which '*' matches any run of characters, including none, and
		/// '?' matches exactly one. Other characters compare without regard to case. A null mask
		/// matches every non-null value.
		/// </summary>
		public static bool StringMatch(string value, string mask)
		{
			if (value == null)
				return false;
			if (mask == null || mask == "*")
				return true;
			if (value.Length == 0 && mask.Length == 0)
				return true;
			if (mask.Length == 0 || value.Length == 0)
				return false;
			switch (mask[0])
			{
				case '*':
					// Tries letting '*' match nothing first, then lets it take one more character
					// of value and keeps the '*'.
					return StringMatch(value, mask.Substring(1)) || StringMatch(value.Substring(1), mask);
				case '?':
					return StringMatch(value.Substring(1), mask.Substring(1));
				default:
					if (value[0].ToString().Equals(mask[0].ToString(), StringComparison.OrdinalIgnoreCase))
						return StringMatch(value.Substring(1), mask.Substring(1));
					else
						return false;
			}
		}
		public static string CleanString(String value)
		{
			if (value == null)
				return String.Empty;
			// Turns line breaks and tabs into spaces, then repeats the replacement until no double
			// space remains, so any run of whitespace ends up as one space.
			String s = value.Replace('\n', ' ').Replace('\r', ' ').Replace('\t', ' ');
			while (s.IndexOf("  ") > -1)
			{
				s = s.Replace("  ", " ");
			}
			return s;
		}
		/// <summary>
		/// Returns the text before the first separator and removes both the text and the separator
		/// from value. Without a separator, the whole value is returned and value becomes empty.
		/// </summary>
		public static string ExtractToken(ref string value, string separator)
		{
			string item;
			int sepPos;
			sepPos = value.IndexOf(separator);
			if (sepPos >= 0)
			{
				item = value.Substring(0, sepPos);
				value = value.Substring(sepPos + separator.Length);
			}
			else
			{
				item = value;
				value = "";
			}
			return item;
		}
		/// <summary>
		/// Collects characters up to the first stop sign. The stop sign itself stays at the front
		/// of value, so a caller must skip it before the next call, or the call will return empty.
		/// </summary>
		public static string ExtractToken(ref string value, char[] stopsigns)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in value)
			{
				if (!ArrayContains(c, stopsigns))
					sb.Append(c);
				else
				{
					break;
				}
			}
			if (sb.Length > 0)
				value = value.Remove(0, sb.Length);
			return sb.ToString();
		}
		public static string ExtractWord(ref string value)
		{
			return ExtractToken(ref value, new char[] { ' ', '\t', '\n', '\r' });
		}
		public static string GetFirstWord(string value)
		{
			// value here is the method's own copy, so the caller's string is not shortened.
			return ExtractWord(ref value);
		}
		/// <summary>
		/// A count at or beyond the length takes the rest and leaves value empty.
		/// </summary>
		public static string ExtractString(ref string value, int count)
		{
			string item;
			if (count >= value.Length)
			{
				item = value;
				value = String.Empty;
				return item;
			}
			item = value.Substring(0, count);
			value = value.Remove(0, count);
			return item;
		}
		public static string[] SplitPath(string path)
		{
			// Empty entries are dropped, so leading, trailing or doubled backslashes add no empty
			// segments.
			return path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
		}
		public static string[] SplitLines(string s)
		{
			List<string> lines = new List<string>();
			using (System.IO.StringReader reader = new System.IO.StringReader(s))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
					lines.Add(line);
			}
			return lines.ToArray();
		}
		public static string JoinStrings(string[] values, string separator)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < values.Length; i++)
			{
				sb.Append(values[i]);
				// The separator goes only between items and is skipped when null or empty, which
				// makes the one-argument overload a plain concatenation.
				if (i < values.Length - 1 && !String.IsNullOrEmpty(separator))
					sb.Append(separator);
			}
			return sb.ToString();
		}
		public static string JoinStrings(String[] values)
		{
			return JoinStrings(values, null);
		}
		public static string AddTrailingChar(string value, char c)
		{
			if (!string.IsNullOrEmpty(value) && value[value.Length - 1] != c)
				value += c;
			return value;
		}
		public static string RemoveTrailingChar(string value, char c)
		{
			if (!string.IsNullOrEmpty(value) && value[value.Length - 1] == c)
				value = value.Remove(value.Length - 1, 1);
			return value;
		}
		public static bool IsNumeric(string value)
		{
			try
			{
				Convert.ToDouble(value);
				return true;
			}
			catch
			{
				return false;
			}
		}
		public static string GetExceptionText(Exception x, bool includeStackTrace)
		{
			return "*** " + x.GetType() + ": " + x.Message + (includeStackTrace ? " [" + x.StackTrace + "]" : string.Empty);
		}
		public static string GetExceptionText(Exception x)
		{
			return GetExceptionText(x, false);
		}
		/// <summary>
		/// Weeks start on Monday: Sunday is remapped from 0 to 7, and daysjan1 counts the days in
		/// the first partial week. If that partial week has 4 or more days, it counts as week 1. A
		/// 53rd week is kept only when the year starts or ends on a Thursday; otherwise it becomes
		/// week 1. If January 1 is a Friday, daysjan1 is 3, day 1 gives ceil(-2/7) = 0, and the
		/// week is taken from December 31 of the previous year.
		/// </summary>
		public static int GetNorwegianWeekNumber(DateTime date)
		{
			bool bigweek = false;
			int day = date.DayOfYear;
			int weekdayjan1 = (int)new DateTime(date.Year, 1, 1).DayOfWeek;
			int weekdaydec1 = (int)new DateTime(date.Year, 12, 31).DayOfWeek;
			if (weekdayjan1 == 0)
				weekdayjan1 = 7;
			if (weekdaydec1 == 0)
				weekdaydec1 = 7;
			int daysjan1 = 8 - weekdayjan1;
			int daysdec1 = 8 - weekdaydec1;

			if (weekdayjan1 == 4 || weekdaydec1 == 4)
				bigweek = true;
			int week = (int)Math.Ceiling((double)(day - daysjan1) / 7);
			if (daysjan1 >= 4)
				week++;
			if (week > 52 && !bigweek)
				week = 1;
			if (week == 0)
			{
				week = GetNorwegianWeekNumber(new DateTime(date.Year - 1, 12, 31));
			}

			return week;
		}
		public static bool ArrayContains<T>(T value, T[] array)
		{
			foreach (var item in array)
			{
				// Uses value.Equals, so a null value throws instead of matching a null item.
				if (value.Equals(item))
					return true;
			}
			return false;
		}
		[Obsolete("Use DateTime.MinValue")]
		public static readonly DateTime DateTimeZero = DateTime.MinValue;
	}
}
