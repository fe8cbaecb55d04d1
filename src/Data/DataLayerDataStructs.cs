/*
 * Maps business-object classes to database tables through attributes. TableAttribute marks the
 * class, and FieldAttribute or its key subclasses mark public instance properties.
 * FieldAttributeInfoCollection gathers the marked properties by reflection into FieldAttributeInfo
 * wrappers that read and write values. BusinessObjectInfo bundles table name, default filter and
 * fields for one type. Nothing is cached, so every construction reflects over the type again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Syvidex.Data
{
	public abstract class BusinessObject
	{
		public object Value
		{
			get
			{
				// Reflects on each read. With several key fields only the first found is used, and
				// reflection does not promise declaration order; with none the result is null.
				FieldAttributeInfo[] pkfields=new FieldAttributeInfoCollection(GetType()).GetPrimaryKeyFields();
				return pkfields.Length>0?pkfields[0].GetValue(this):null;
			}
		}
		
		public bool IsIncomplete { get; set; }
	}
	
	[AttributeUsage(AttributeTargets.Class)]
	public class TableAttribute : Attribute
	{
		public TableAttribute(string tablename)
		{
			TableName=tablename;
		}
		
		public string TableName { get; set; }
		
		public string DefaultFilter { get; set; }
		
		public static TableAttribute GetAttribute(Type type)
		{
			// Inherit is true, so a base-class table attribute applies to subclasses; a class
			// without one gives null.
			return (TableAttribute)Attribute.GetCustomAttribute(type, typeof(TableAttribute), true);
		}
	}
	
	[AttributeUsage(AttributeTargets.Property)]
	public class FieldAttribute : Attribute
	{
		public FieldAttribute(string fieldname)
		{
			FieldName=fieldname;
		}
		
		public string FieldName { get; set; }
		
		public bool ReadOnly { get; set; }
		
		public object NullValue { get; set; }
		
		public bool UseEnumTextValue { get; set; }
	}
	
	/// <summary>
	/// As a FieldAttribute subclass it is found by the FieldAttribute lookup, and IsPrimaryKey
	/// tells it apart by type.
	/// </summary>
	public class PrimaryKeyAttribute : FieldAttribute
	{
		public PrimaryKeyAttribute(string fieldname) : base(fieldname)
		{
		}
		
		public bool AutoIncrement { get; set; }
	}
	
	/// <summary>
	/// Found through the same FieldAttribute lookup; IsForeignKey and the Fields property depend on
	/// this type.
	/// </summary>
	public class ForeignKeyAttribute : FieldAttribute
	{
		public ForeignKeyAttribute(string fieldname, string primarytablename, string primaryfieldname) : base(fieldname)
		{
			PrimaryTableName=primarytablename;
			PrimaryFieldName=primaryfieldname;
		}
		
		public string PrimaryTableName { get; set; }
		
		public string PrimaryFieldName { get; set; }
	}
	
	public class FieldAttributeInfo
	{
		private PropertyInfo property;
		
		private FieldAttribute attribute;
		
		private FieldAttributeInfoCollection fields;
		
		public FieldAttributeInfo(PropertyInfo property, FieldAttribute attribute)
		{
			this.property=property;
			this.attribute=attribute;
		}
		
		public string FieldName
		{
			get { return attribute.FieldName; }
		}
		
		public Type PropertyType
		{
			get { return property.PropertyType; }
		}
		
		public bool IsPrimaryKey
		{
			get { return attribute is PrimaryKeyAttribute; }
		}
		
		public bool IsForeignKey
		{
			get { return attribute is ForeignKeyAttribute; }
		}
		
		public bool IsReadOnlyField
		{
			get { return attribute.ReadOnly; }
		}
		
		public bool IsAutoIncrementField
		{
			// IsPrimaryKey is checked first so the cast only runs on primary-key attributes.
			get { return IsPrimaryKey && ((PrimaryKeyAttribute)attribute).AutoIncrement; }
		}
		
		public object NullValue
		{
			get { return attribute.NullValue; }
		}
		
		public bool UseEnumTextValue
		{
			get { return attribute.UseEnumTextValue; }
		}
		
		public string Expression { get; set; }
		
		public FieldAttributeInfoCollection Fields
		{
			get
			{
				// Built once on first use and only for foreign keys; for other fields it stays
				// null. It describes the properties of the type the foreign-key property holds.
				if(fields==null && IsForeignKey)
					fields=new FieldAttributeInfoCollection(PropertyType);
				return fields;
			}
		}
		
		public object GetValue(object o)
		{
			return property.GetValue(o, null);
		}
		
		public void SetValue(object o, object value)
		{
			property.SetValue(o, value, null);
		}
		
		public ForeignKeyAttribute GetForeignKeyAttribute()
		{
			return attribute as ForeignKeyAttribute;
		}
	}
	
	public class FieldAttributeInfoCollection : List<FieldAttributeInfo>
	{
		public FieldAttributeInfoCollection(Type type)
		{
			foreach(PropertyInfo property in type.GetProperties(BindingFlags.Instance|BindingFlags.Public))
			{
				// A property carrying two FieldAttribute-derived attributes makes this lookup
				// throw AmbiguousMatchException.
				FieldAttribute attribute=(FieldAttribute)Attribute.GetCustomAttribute(property, typeof(FieldAttribute), true);
				if(attribute!=null)
					Add(new FieldAttributeInfo(property, attribute));
			}
		}
		
		public FieldAttributeInfo[] GetPrimaryKeyFields()
		{
			// Returns an empty array when no property is a primary key.
			return FindAll(field => field.IsPrimaryKey).ToArray();
		}
	}
	
	public class BusinessObjectInfo
	{
		public BusinessObjectInfo(Type type)
		{
			// The type must carry TableAttribute; otherwise table is null and the next line
			// throws.
			TableAttribute table=TableAttribute.GetAttribute(type);
			TableName=table.TableName;
			DefaultFilter=table.DefaultFilter;
			Fields=new FieldAttributeInfoCollection(type);
		}
		
		public string TableName { get; private set; }
		
		public string DefaultFilter { get; private set; }
		
		public FieldAttributeInfoCollection Fields { get; private set; }
	}
}
