/*
 * Builds SQL insert and update statements as plain text from a table name and two field
 * collections, one for the values to set and one for the where conditions. QueryFieldCollection
 * turns typed values into fields, optionally storing a caller-chosen sentinel value as NULL, and
 * renders them as bracketed names joined to literal values. Each statement method checks for
 * fields and a table name and then concatenates the pieces. Clear resets all three parts so a
 * builder can be reused.
 */
using System;

namespace Syvidex.Data
{
    public class QueryBuilder
    {
        private QueryFieldCollection fields;
        private QueryFieldCollection wheres;
        private string tablename;

        public QueryBuilder(string tablename)
        {
            this.fields = new QueryFieldCollection();
            this.wheres = new QueryFieldCollection();
            this.tablename = tablename;
        }

        /// <summary>
        /// Leaves the table name empty, so TableName must be set before any statement is built.
        /// </summary>
        public QueryBuilder()
            : this("")
        {
        }

        public void Clear()
        {
            // Resetting to an empty name rather than keeping the old one means a reused builder
            // fails in GetTableName until TableName is set again.
            this.tablename = "";
            this.fields.Clear();
            this.wheres.Clear();
        }

        //-----------------//

        private string GetTableName()
        {
            if (this.tablename == null || this.tablename == "")
                throw new Exception("TableName not specified.");

            // Each dot-separated part is trimmed and bracketed, so "dbo . Users" becomes
            // "[dbo].[Users]".
            string[] arr = this.tablename.Split('.');

            for (int i = 0; i < arr.Length; i++)
                arr[i] = "[" + arr[i].Trim() + "]";

            return Function.JoinStrings(arr, ".");
        }

        private void CheckFields()
        {
            // Both statements need at least one field; Wheres may stay empty.
            if (fields.Count == 0)
                throw new Exception("No fields specified.");
        }

        public string GetInsertStatement()
        {
            CheckFields();
            // Names and values come from separate passes over the same collection, so their
            // positions match one for one.
            return "insert " + this.GetTableName() + " (" + this.fields.GetNames() + ") values ("
                + this.fields.GetValues() + ")";
        }

        public string GetUpdateStatement()
        {
            CheckFields();

            // Set pairs are joined with commas and where pairs with " and ". With no Wheres the
            // where clause is left out entirely, giving for example "update [T] set [a]=…,[b]=…".
            return "update " + this.GetTableName() + " set " + this.fields.GetNamesAndValues(",") +
                (this.Wheres.Count > 0 ? " where " + this.wheres.GetNamesAndValues(" and ") : String.Empty);
        }

        //-----------------//

        public string TableName
        {
            set
            {
                this.tablename = value;
            }
            get
            {
                return this.tablename;
            }
        }

        public QueryFieldCollection Fields
        {
            get
            {
                return this.fields;
            }
        }

        public QueryFieldCollection Wheres
        {
            get
            {
                return this.wheres;
            }
        }
    }

    public class QueryFieldCollection : FieldCollection
    {
        /// <summary>
        /// Null fields render as NULL and strings as quoted text. Dates render as yyyy-MM-dd, with
        /// a THH:mm:ss part added only when the time of day is not midnight, and every other type
        /// uses the field's Value text unchanged.
        /// </summary>
        private string GetValueData(Field field)
        {
            if (field.IsNull)
                return "NULL";

            switch (field.DataType)
            {
                case DataType.String:
                    return Function.SingleQuote(field.Value);
                case DataType.DateTime:
                    string format = "yyyy-MM-dd";

                    if (field.DateTimeValue.TimeOfDay != new TimeSpan())
                        format += "THH:mm:ss";

                    return Function.SingleQuote(field.DateTimeValue.ToString(format));
            }

            return field.Value;
        }

        /// <summary>
        /// The overloads taking nullvalue store NULL when value equals it, so a caller can map a
        /// sentinel such as -1 to NULL; the overloads without nullvalue store the value as given,
        /// except the DateTime one.
        /// </summary>
        public void Add(string name, string value, string nullvalue)
        {
            Field field = new Field(name, DataType.String);

            if (value == nullvalue)
                field.IsNull = true;
            else
                field.StringValue = value;

            this.Add(field);
        }

        public void Add(string name, string value)
        {
            Field field = new Field(name, DataType.String);
            field.StringValue = value;
            this.Add(field);
        }

        public void Add(string name, int value, int nullvalue)
        {
            Field field = new Field(name, DataType.Int32);

            if (value == nullvalue)
                field.IsNull = true;
            else
                field.Int32Value = value;

            this.Add(field);
        }

        public void Add(string name, int value)
        {
            Field field = new Field(name, DataType.Int32);
            field.Int32Value = value;
            this.Add(field);
        }

        public void Add(string name, double value, double nullvalue)
        {
            Field field = new Field(name, DataType.Double);

            if (value == nullvalue)
                field.IsNull = true;
            else
                field.DoubleValue = value;

            this.Add(field);
        }

        public void Add(string name, double value)
        {
            Field field = new Field(name, DataType.Double);
            field.DoubleValue = value;
            this.Add(field);
        }

        public void Add(string name, bool value, bool nullvalue)
        {
            Field field = new Field(name, DataType.Boolean);

            if (value == nullvalue)
                field.IsNull = true;
            else
                field.BooleanValue = value;

            this.Add(field);
        }

        public void Add(string name, bool value)
        {
            Field field = new Field(name, DataType.Boolean);
            field.BooleanValue = value;
            this.Add(field);
        }

        public void Add(string name, DateTime value, DateTime nullvalue)
        {
            Field field = new Field(name, DataType.DateTime);

            if (value == nullvalue)
                field.IsNull = true;
            else
                field.DateTimeValue = value;

            this.Add(field);
        }

        public void Add(string name, DateTime value)
        {
            Field field = new Field(name, DataType.DateTime);

            // A default DateTime is treated as NULL even though no sentinel was passed.
            if (value == new DateTime())
                field.IsNull = true;
            else
                field.DateTimeValue = value;

            this.Add(field);
        }

        public void Add(string name, object value)
        {
            if (value != null)
            {
                // Dispatches on the runtime type name. Types not listed, such as long or decimal,
                // fall to the default case and are stored as strings.
                switch (value.GetType().ToString())
                {
                    case "System.Int16":
                    case "System.UInt16":
                    case "System.Int32":
                        // Int16 and UInt16 values both fit in an int, so they go through the Int32
                        // overload.
                        this.Add(name, Convert.ToInt32(value.ToString()));
                        break;
                    case "System.UInt32":
                        // A uint can exceed int.MaxValue, reaching 4294967295, so it is stored as
                        // a double instead.
                        this.Add(name, Convert.ToDouble(value));
                        break;
                    case "System.Boolean":
                        this.Add(name, (bool)value);
                        break;
                    case "System.Double":
                        this.Add(name, (double)value);
                        break;
                    case "System.DateTime":
                        this.Add(name, (DateTime)value);
                        break;
                    default:
                        this.Add(name, value.ToString());
                        break;
                }
            }
            else
            {
                // A null object becomes an Int32 field whose value equals the sentinel 0, so it
                // renders as NULL.
                this.Add(name, 0, 0);
            }
        }

        public void AddCustom(string name, string value)
        {
            // Sets the Value text directly instead of using the typed setters of the other
            // overloads.
            Field field = new Field(name);
            field.Value = value;
            this.Add(field);
        }

        public string GetNames()
        {
            string s = "";

            // Commas go only between items: fields a and b give "[a],[b]", and an empty collection
            // gives "".
            for (int i = 0; i < this.Count; i++)
                s += "[" + this[i].Name + "]" + (i < this.Count - 1 ? "," : "");

            return s;
        }

        public string GetValues()
        {
            string s = "";

            for (int i = 0; i < this.Count; i++)
                s += this.GetValueData(this[i]) + (i < this.Count - 1 ? "," : "");

            return s;
        }

        public string GetNamesAndValues(string sep)
        {
            string s = "";

            for (int i = 0; i < this.Count; i++)
                s += "[" + this[i].Name + "]=" + this.GetValueData(this[i])
                    + (i < this.Count - 1 ? sep : "");

            return s;
        }
    }
}
