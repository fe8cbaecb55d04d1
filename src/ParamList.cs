/*
 * Holds an ordered list of named string values, looked up case-insensitively. Typed values are
 * stored in fixed text forms and converted back by the Get methods. Every Add overload funnels
 * into Add(Param), which, while Unique is on, overwrites the value and type of an existing entry
 * instead of appending, and which sets Modified. Parse fills the list from separated text, and
 * ToString writes it back with the same separators. Failed lookups give "", 0, false, 0.0 or a
 * zero-tick DateTime rather than throwing.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Globalization;

namespace Syvidex
{
    /// <summary>
    /// Summary description for Params.
    /// </summary>
    [Obsolete("Use Syvidex.VariableCollection or Syvidex.IVariables")]
    public class ParamList : List<Param>, IVariables
    {
        private string fieldseparator = "=";
        private string lineseparator = "\r\n";
        /// <summary>
        /// Captured once, when the list is created. Add(double) and GetDouble swap it with '.', so
        /// under a comma culture 3.5 is stored as "3.5".
        /// </summary>
        private string decimalseparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        private bool modified = false;
        private bool unique = true;

        public ParamList()
        {

        }

        public ParamList(string data)
            : this()
        {
            Parse(data);
        }

        public ParamList(string[] data)
            : this()
        {
            Parse(data);
        }

        [Obsolete("Use ParamList.Add(ParamList) instead.")]
        public void CopyFrom(ParamList paramlist)
        {
            foreach (Param p in paramlist)
                Add(p);
        }

        public int Add(string name, string value)
        {
            Param param = new Param();
            param.Name = name;
            param.Value = value;
            param.DataType = Syvidex.Data.DataType.String;
            return Add(param);
        }

        public int Add(string name, int value)
        {
            Param param = new Param();
            param.Name = name;
            param.Value = value.ToString();
            param.DataType = Syvidex.Data.DataType.Int32;
            return Add(param);
        }

        public int Add(string name, bool value)
        {
            Param param = new Param();
            param.Name = name;
            // Booleans are stored as "1" or "0", which GetBoolean reads back through GetInteger.
            param.Value = value ? "1" : "0";
            param.DataType = Syvidex.Data.DataType.Boolean;
            return Add(param);
        }

        public int Add(string name, double value)
        {
            Param param = new Param();
            param.Name = name;
            param.Value = value.ToString().Replace(decimalseparator, ".");
            param.DataType = Syvidex.Data.DataType.Double;
            return Add(param);
        }

        public int Add(string name, DateTime value)
        {
            Param param = new Param();
            param.Name = name;
            // Fourteen digits, year to second, which is the form GetDateTime parses.
            param.Value = value.ToString("yyyyMMddHHmmss");
            param.DataType = Syvidex.Data.DataType.DateTime;
            return Add(param);
        }

        /// <summary>
        /// Hides rather than overrides List.Add, so calls made through a List&lt;Param&gt; or
        /// interface reference bypass this uniqueness logic. When the name already exists, the
        /// stored element keeps its object and name spelling and takes only the new value and type.
        /// The passed Param is not stored.
        /// </summary>
        public new int Add(Param param)
        {
            modified = true;
            if (unique)
            {
                int ix = IndexOf(param.Name);
                if (ix > -1)
                {
                    this[ix].Value = param.Value;
                    this[ix].DataType = param.DataType;
                    return ix;
                }
                else
                {
                    base.Add(param);
                    // Uses List's own IndexOf(Param), not the name lookup.
                    return IndexOf(param);
                }
            }
            else
            {
                base.Add(param);
                return IndexOf(param);
            }
        }

        public void Add(ParamList paramlist)
        {
            foreach (Param param in paramlist)
            {
                Add(param);
            }
        }

        /// <summary>
        /// Removes only the first case-insensitive match. With Unique off, later entries of the
        /// same name remain.
        /// </summary>
        public void Remove(string name)
        {
            for (int n = 0; n < this.Count; n++)
                if (String.Compare(name, this[n].Name, true) == 0)
                {
                    this.RemoveAt(n);
                    return;
                }
        }

        [Obsolete("Use Syvidex.System.ParamList.Contains(String)")]
        public bool Exists(string name)
        {
            return Contains(name);
        }

        public bool Contains(string name)
        {
            return IndexOf(name) >= 0;
        }

        public string[] GetNames()
        {
            List<string> names = new List<string>();
            foreach (Param p in this)
                names.Add(p.Name);
            return names.ToArray();
        }

        public void Parse(string data)
        {
            // Clear does not reset Modified, and each Add sets it, so parsing non-empty text
            // leaves Modified true. Each line's text before the field separator becomes the name,
            // and the rest becomes the value.
            this.Clear();
            while (data != "")
            {
                string s = Function.ExtractToken(ref data, lineseparator);
                Add(Function.ExtractToken(ref s, fieldseparator), s);
            }
        }

        public void Parse(string[] data)
        {
            this.Clear();
            int n;
            foreach (string s in data)
            {
                // Always splits at the first '=', not at FieldSeparator, and trims both parts. A
                // line without '=' becomes a name with an empty value. Because Add is used, a
                // repeated name overwrites: {"A = 1", "a=3"} leaves one entry A with value "3".
                n = s.IndexOf('=');
                if (n >= 0 && n < s.Length)
                    Add(s.Substring(0, n).Trim(), s.Substring(n + 1).Trim());
                else
                    Add(s, "");
            }
        }

        public int IndexOf(string name)
        {
            int ix = -1;
            for (int t = 0; t < this.Count; t++)
            {
                if (String.Compare(name, this[t].Name, true) == 0)
                {
                    ix = t;
                    break;
                }
            }
            return ix;
        }

        public string GetString(string name)
        {
            // A missing name and an empty value both give "", which the typed getters turn into
            // their zero result.
            int ix = IndexOf(name);
            if (ix >= 0)
                return this[ix].Value;
            else
                return "";
        }

        [Obsolete("Use Syvidex.System.ParamList.GetInteger(String)")]
        public int GetInt(string name)
        {
            return GetInteger(name);
        }

        public int GetInteger(string name)
        {
            try
            {
                // Int32.Parse uses the current culture. Any failure, including a missing name, is
                // swallowed and gives 0.
                return Int32.Parse(GetString(name));
            }
            catch
            {
                return 0;
            }
        }

        [Obsolete("Use Syvidex.System.ParamList.GetBoolean(String)")]
        public bool GetBool(string name)
        {
            return GetBoolean(name);
        }

        public bool GetBoolean(string name)
        {
            // Only positive integers count as true: "1" is true, while "0", "-1" and non-numeric
            // text are false.
            return GetInteger(name) > 0;
        }

        public double GetDouble(string name)
        {
            try
            {
                // Reverses the swap done in Add(double): under a comma culture, "3.5" becomes
                // "3,5" before parsing.
                return Double.Parse(GetString(name).Replace(".", decimalseparator));
            }
            catch
            {
                return 0.0;
            }
        }

        [Obsolete("Use Syvidex.System.ParamList.GetDateTime(String)")]
        public DateTime GetDate(string name)
        {
            return GetDateTime(name);
        }

        public DateTime GetDateTime(string name)
        {
            string s = this[name].Trim();
            // Only the yyyyMMdd and yyyyMMddHHmmss shapes are accepted. Any other length, or
            // digits that form no valid date (such as month 13), give new DateTime(0L), which is
            // DateTime.MinValue.
            if (s.Length != 8 && s.Length != 14)
                return new DateTime(0L);
            int y = 1, m = 1, d = 1, hh = 0, mm = 0, ss = 0;
            try
            {
                if (s.Length >= 8)
                {
                    y = Int32.Parse(s.Substring(0, 4));
                    m = Int32.Parse(s.Substring(4, 2));
                    d = Int32.Parse(s.Substring(6, 2));
                }
                if (s.Length > 8)
                {
                    hh = Int32.Parse(s.Substring(8, 2));
                    mm = Int32.Parse(s.Substring(10, 2));
                    ss = Int32.Parse(s.Substring(12, 2));
                }
                return new DateTime(y, m, d, hh, mm, ss);
            }
            catch
            {
                return new DateTime(0L);
            }
        }

        public override string ToString()
        {
            string p = "";
            for (int t = 0; t < this.Count; t++)
                p += this[t].ToString(fieldseparator) + lineseparator;
            return p;
        }

        public string[] ToStringArray()
        {
            string[] p = new string[this.Count];
            for (int t = 0; t < this.Count; t++)
                p[t] = this[t].ToString(fieldseparator);
            return p;
        }

        public string this[string name]
        {
            get { return GetString(name); }
            // Setting stores a String-typed entry through Add. With Unique off this appends a
            // duplicate, which the getter never returns because it reads the first match.
            set { Add(name, value); }
        }

        public bool Unique
        {
            get { return unique; }
            set { unique = value; }
        }

        public string FieldSeparator
        {
            get { return fieldseparator; }
            set { fieldseparator = value; }
        }

        public string LineSeparator
        {
            get { return lineseparator; }
            set { lineseparator = value; }
        }

        public bool Modified
        {
            get { return modified; }
            set { modified = value; }
        }

        #region IVariables Members

        public object GetValue(string name)
        {
            // Always returns the stored string, never a typed value.
            return GetString(name);
        }

        #endregion
    }
}
