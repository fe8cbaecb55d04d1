/*
 * A list of Variables looked up by name without regard to case, where Add with a name already
 * present replaces that entry's value instead of adding another. Each lookup scans the list in
 * order and takes the first match. For a missing name the typed getters give 0, an empty string,
 * false or DateTime.MinValue; otherwise they use the Variable's own conversion.
 */
using System;
using System.Collections.Generic;

namespace Syvidex
{
    public class VariableCollection : List<Variable>, IVariableCollection
    {
        public static VariableCollection Parse(string data)
        {
            VariableCollection result = new VariableCollection();
            // Blank lines and CR/LF pairs produce no entries. Each line is passed by reference to
            // ExtractToken with "=", and whatever ExtractToken leaves in it becomes the value.
            // Through Add, a repeated name keeps its last value.
            foreach (string line in data.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string value = line;
                result.Add(Function.ExtractToken(ref value, "="), value);
            }
            return result;
        }

        public void Add(string name, object value)
        {
            Variable item = GetItem(name);
            if (item != null)
                item.Value = value;
            else
                Add(new Variable(name, value));
        }

        public void Remove(string name)
        {
            Variable item = GetItem(name);
            if (item != null)
                Remove(item);
        }

        public Variable GetItem(string name)
        {
            // String.Compare with ignoreCase set to true compares by the current culture.
            foreach (Variable item in this)
                if (String.Compare(item.Name, name, true) == 0)
                    return item;
            return null;
        }

        public bool Contains(string name)
        {
            return GetItem(name) != null;
        }

        public string[] GetNames()
        {
            return ConvertAll(item => item.Name).ToArray();
        }

        public string ToString(string separator)
        {
            return String.Join(separator, ConvertAll(item => item.ToString()).ToArray());
        }

        public object this[string name]
        {
            get { return GetValue(name); }
            // Assigning through the indexer goes through Add, so it creates a variable or
            // overwrites one.
            set { Add(name, value); }
        }

        #region IVariables Members

        public object GetValue(string name)
        {
            Variable item = GetItem(name);
            return item == null ? null : item.Value;
        }

        public string GetString(string name)
        {
            Variable item = GetItem(name);
            return item == null ? String.Empty : item.StringValue;
        }

        public int GetInteger(string name)
        {
            Variable item = GetItem(name);
            return item == null ? 0 : item.IntegerValue;
        }

        public double GetDouble(string name)
        {
            Variable item = GetItem(name);
            return item == null ? 0.0 : item.DoubleValue;
        }

        public bool GetBoolean(string name)
        {
            Variable item = GetItem(name);
            return item != null && item.BooleanValue;
        }

        public DateTime GetDateTime(string name)
        {
            Variable item = GetItem(name);
            return item == null ? DateTime.MinValue : item.DateTimeValue;
        }

        #endregion
    }
}
