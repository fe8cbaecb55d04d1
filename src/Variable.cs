/*
 * A named value of any type, with typed views of it. Each typed getter returns the stored object
 * directly when it already has that type and otherwise parses its string form through Function.
 * Each setter stores what it is given unchanged, so the stored type follows the last setter used.
 * A null value reads as an empty string and as TypeCode.Empty.
 */
using System;

namespace Syvidex
{
    public class Variable : IVariable
    {
        private string name;
        private object value;

        public Variable(string name, object value)
        {
            this.name = name;
            this.value = value;
        }

        public override string ToString()
        {
            // Gives name=value, e.g. 'Port=80', and 'Port=' when the value is null.
            return name + "=" + StringValue;
        }

        public string Name
        {
            get { return name; }
        }

        public TypeCode ValueType
        {
            get { return value == null ? TypeCode.Empty : Type.GetTypeCode(value.GetType()); }
        }

        public bool IsNull
        {
            get { return value == null; }
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public string StringValue
        {
            get { return value == null ? String.Empty : value.ToString(); }
            set { this.value = value; }
        }

        public int IntegerValue
        {
            // A stored long or short is not an int, so it goes through its string form: 5L becomes
            // ParseInteger("5").
            get { return value is int ? (int)value : Function.ParseInteger(StringValue); }
            set { this.value = value; }
        }

        public double DoubleValue
        {
            get { return value is double ? (double)value : Function.ParseDouble(StringValue); }
            set { this.value = value; }
        }

        public bool BooleanValue
        {
            get { return value is bool ? (bool)value : Function.ParseBoolean(StringValue); }
            set { this.value = value; }
        }

        public DateTime DateTimeValue
        {
            get { return value is DateTime ? (DateTime)value : Function.ParseDateTime(StringValue); }
            set { this.value = value; }
        }
    }
}
