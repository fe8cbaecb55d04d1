/*
 * Adapts an IDataReader to IQueryReader and reads the current row's columns by name. The typed
 * getters go through the generic GetValue, which turns DBNull into a default for the type and
 * throws InvalidCastException when the stored object has another type. GetInteger and GetDouble
 * first accept strings through Function's parsers, and GetInteger also converts byte, short and
 * long. As with any IDataReader, the getters read the row reached by the last Read, and Dispose
 * closes the wrapped reader.
 */
using System;
using System.Collections;
using System.Data;

namespace Syvidex.Data
{
    public class QueryReader : IQueryReader
    {
        private IDataReader reader;

        public QueryReader(IDataReader reader)
        {
            this.reader = reader;
        }

        private T GetValue<T>(string name, T nullvalue)
        {
            object value = GetValue(name);
            if (value is DBNull)
                return nullvalue;
            // The type test is exact, so an int column read through GetDouble, or a decimal
            // column, throws instead of converting.
            if (value is T)
                return (T)value;
            throw new InvalidCastException(String.Format("The column {0} ({1}) cannot be converted to {2}.", name, value.GetType(), typeof(T)));
        }

        #region IQueryReader Members

        public bool Read()
        {
            return reader.Read();
        }

        public bool IsNull(string name)
        {
            return GetValue(name) is DBNull;
        }

        public void Fill(DataTable table)
        {
            table.Load(reader);
        }

        public void Dispose()
        {
            reader.Close();
        }

        public bool Contains(string name)
        {
            // Matching ignores case, so 'ID' finds a column named 'Id'. The array of names is
            // rebuilt on every call.
            return Array.FindIndex(GetNames(), s => s.Equals(name, StringComparison.OrdinalIgnoreCase)) > -1;
        }

        public int Count
        {
            get { return reader.FieldCount; }
        }

        public string[] GetNames()
        {
            string[] names = new string[reader.FieldCount];
            for (int i = 0; i < names.Length; i++)
                names[i] = reader.GetName(i);
            return names;
        }

        public bool GetBoolean(string name)
        {
            return GetValue(name, false);
        }

        public DateTime GetDateTime(string name)
        {
            // DBNull gives a DateTime of zero ticks, which equals DateTime.MinValue.
            return GetValue(name, new DateTime(0));
        }

        public double GetDouble(string name)
        {
            object value = GetValue(name);
            if (value is string)
                return Function.ParseDouble((string)value);
            return GetValue(name, 0.0);
        }

        public int GetInteger(string name)
        {
            object value = GetValue(name);
            if (value is string)
                return Function.ParseInteger((string)value);
            // Convert.ToInt32 throws OverflowException for a long outside the int range.
            if (value is byte || value is short || value is long)
                return Convert.ToInt32(value);
            return GetValue(name, 0);
        }

        public string GetString(string name)
        {
            return GetValue(name, String.Empty);
        }

        public object GetValue(string name)
        {
            return reader[name];
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerating the reader yields the column names, not the row's values.
            return GetNames().GetEnumerator();
        }

        #endregion
    }
}
