/*
 * Maps classes that carry table, field and key attributes onto SQL Server tables by reflection,
 * and sends the generated SQL through the inherited Database methods. Select<T> has
 * GetSelectStatement build the query with the nested SelectBuilder, which left-joins each
 * foreign-key table and aliases repeated column names. CreateFromReader then turns each row into
 * an object and fills referenced objects from the same row. GetSelectStatement stores each alias
 * in the field's Expression and CreateFromReader reads columns by that alias, so both must use the
 * same BusinessObjectInfo, in that order. Save updates when a row with the object's key values
 * exists and inserts otherwise.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;

namespace Syvidex.Data
{
	public class DataLayerEngine : Database
	{
		/// <summary>
		/// Collects column expressions and join clauses, then ToString joins them into one
		/// statement of the form "select cols from [table] joins where ... order by ...".
		/// </summary>
		private class SelectBuilder
		{
			private List<string> fields=new List<string>();
		
			private List<string> from=new List<string>();
		
			/// <summary>
			/// Next alias number; the aliases handed out by one builder never repeat.
			/// </summary>
			private int expr=0;
		
			public SelectBuilder()
			{
			}
		
			public string NewExpression()
			{
				// Post-increment, so the first call returns "Expr0" and the next "Expr1".
				return "Expr"+(expr++);
			}
		
			public void AddField(string tablename, string fieldname)
			{
				AddField(tablename, fieldname, null);
			}
		
			public void AddField(string tablename, string fieldname, string expression)
			{
				string fieldliteral=string.Format("[{0}].[{1}]", tablename, fieldname);
			
				// With expression "Expr0", table "Customer" and field "Name", the column becomes
				// "Expr0=[Customer].[Name]", the T-SQL alias=column form.
				if(!string.IsNullOrEmpty(expression))
					fieldliteral=expression+"="+fieldliteral;
				
				fields.Add(fieldliteral);
			}
		
			public bool ContainsField(string fieldname)
			{
				// Compares only the segment after the first dot, so a column of the same name from
				// any joined table counts; for "Expr0=[Customer].[Id]" that segment is "[Id]".
				foreach(string s in fields)
					if(s.Split('.')[1].Equals("["+fieldname+"]")) return true;
				
				return false;
			}
		
			public void Join(string primarytablename, string primaryfieldname, string foreigntablename, string foreignfieldname)
			{
				// Example: ("Customer","Id","Order","CustomerId") gives "left join [Customer] on
				// [Customer].[Id]=[Order].[CustomerId]"; a left join keeps rows that have no match
				// and leaves the joined columns null.
				from.Add(string.Format("left join [{0}] on [{0}].[{1}]=[{2}].[{3}]", primarytablename, primaryfieldname, foreigntablename, foreignfieldname));
			}
		
			public string TableName
			{
				get { return tablename; }
				set { tablename=value; }
			}
		
			private string tablename;
		
			public string Where
			{
				get { return where; }
				set { where=value; }
			}
		
			private string where;
		
			public string OrderBy
			{
				get { return orderby; }
				set { orderby=value; }
			}
		
			private string orderby;
		
			public override string ToString()
			{
				StringBuilder sb=new StringBuilder("select ");
			
				foreach(string s in fields)
				{
					sb.Append(s);
					sb.Append(",");
				}
				
				// Drops the trailing comma after the last column; with no fields it drops the
				// space after "select" instead.
				sb.Remove(sb.Length-1, 1);
	
				sb.Append(" from [" + TableName + "] ");
			
				foreach(string s in from)
				{
					sb.Append(s);
					sb.Append(" ");
				}
			
				if(!string.IsNullOrEmpty(Where))
				{
					sb.Append(" where ");
					sb.Append(Where);
				}
			
				if(!string.IsNullOrEmpty(OrderBy))
				{
					sb.Append(" order by ");
					sb.Append(OrderBy);
				}
				
				return sb.ToString();
			}
		}
		
		public DataLayerEngine(string connectionstring) : base(new SqlConnection(connectionstring))
		{
			// Level 0 is the selected object itself, so depth 1 fills it and one level of
			// referenced objects; objects deeper than that are created empty.
			SelectDepth=1;
		}
		
		public int GetLastIdentityValue()
		{
			// On SQL Server @@identity comes back as a decimal; when no identity was generated in
			// the session it arrives as DBNull and falls into the exception branch.
			object result=QueryScalar("select @@identity");
			
			if(result.GetType()==typeof(Decimal))
				return Convert.ToInt32(result);
			else
				throw new Exception("Invalid identity value type: "+result.GetType());
		}
		
		private static FieldAttribute GetFieldAttribute(PropertyInfo property)
		{
			FieldAttribute[] ia=(FieldAttribute[])property.GetCustomAttributes(typeof(FieldAttribute), true);
			if(ia.Length>0)
				return ia[0];
			else
				return null;
		}
		
		private static FieldAttribute[] GetFieldAttributes(Type type)
		{
			List<FieldAttribute> fa=new List<FieldAttribute>();
			
			PropertyInfo[] pia=type.GetProperties(BindingFlags.Instance|BindingFlags.Public);
			
			foreach(PropertyInfo pi in pia)
			{
				FieldAttribute fi=GetFieldAttribute(pi);
				if(fi!=null)
					fa.Add(fi);
			}
			
			return fa.ToArray();
		}
		
		private static string[] GetFieldNames(string tablename, FieldAttribute[] fields)
		{
            List<string> names = new List<string>();
			
			foreach(FieldAttribute fi in fields)
				names.Add(string.Format("[{0}].[{1}]", tablename, fi.FieldName));
			
			return names.ToArray();
		}
		
		/// <summary>
		/// Writes one object: collects the values of every field that is neither key nor read-only,
		/// then chooses update or insert by counting rows that match the primary-key values.
		/// </summary>
		private void SaveObjectSql(BusinessObject o, TableAttribute table)
		{
            FieldAttributeInfoCollection ficollection = new FieldAttributeInfoCollection(o.GetType());
			
            QueryBuilder qbuilder = new QueryBuilder(table.TableName);
			
			foreach(FieldAttributeInfo fi in ficollection)
			{
				if(!fi.IsPrimaryKey && !fi.IsReadOnlyField)
				{
					object fieldvalue=null;
					
					if(fi.IsForeignKey)
					{
                        // A foreign-key property contributes the referenced object's Value; when
                        // the property is null the column is written as null.
                        fieldvalue = ((BusinessObject)fi.GetValue(o))?.Value;
					}
					else
					{
						fieldvalue=fi.GetValue(o);

						// NullValue acts as a sentinel: if it is 0 and the property holds 0, the
						// column is written as null.
						if(fieldvalue!=null && fi.NullValue!=null && fi.NullValue.Equals(fieldvalue))
							fieldvalue=null;

						if(fieldvalue is Enum)
						{
							// The else branch unboxes to int, which requires the enum's underlying
							// type to be int.
							if(fi.UseEnumTextValue)
								fieldvalue=fieldvalue.ToString();
							else
								fieldvalue=(int)fieldvalue;
						}
					}
					
					qbuilder.Fields.Add(fi.FieldName, fieldvalue);
				}
			}
			
			// One condition is appended per key field, built from its name and value and joined
			// with " and ".
			string where="select count(*) from ["+table.TableName+"] where ";
			
			FieldAttributeInfo[] pkfields=ficollection.GetPrimaryKeyFields();
			
			if(pkfields.Length>0)
			{
				bool first=true;
				
				foreach(FieldAttributeInfo fi in pkfields)
				{
					QueryFieldCollection key=new QueryFieldCollection();
					key.Add(fi.FieldName, fi.GetValue(o));
					
					if(first)
						first=false;
					else
						where+=" and ";
					
					where+=key.GetNamesAndValues("");
				}
				
				// A count above zero means the row exists, so the key values become the update's
				// where conditions rather than columns.
				if((int)QueryScalar(where)>0)
				{
					// Update
					foreach(FieldAttributeInfo fi in pkfields)
						qbuilder.Wheres.Add(fi.FieldName, fi.GetValue(o));
					
					Execute(qbuilder.GetUpdateStatement());
				}
				else
				{
					// Insert
			
					if(pkfields.Length>0 && pkfields[0].IsAutoIncrementField)
					{
						// Only the first key field's auto-increment flag is checked; that key is
						// not among the inserted columns, and its generated value is written back
						// to the object.
						Execute(qbuilder.GetInsertStatement());
						// Must follow the insert on the same connection, because @@identity
						// reports the last identity generated in the session.
						pkfields[0].SetValue(o, GetLastIdentityValue());
					}
					else
					{
						// Keys that the server does not generate are supplied as ordinary columns.
						foreach(FieldAttributeInfo fi in pkfields)
							qbuilder.Fields.Add(fi.FieldName, fi.GetValue(o));
							
						Execute(qbuilder.GetInsertStatement());
					}
				}
			}
			else
			{
				// Without primary-key fields no existence check is possible, so every save
				// inserts.
				Execute(qbuilder.GetInsertStatement());
			}
		}
		
		private BusinessObject CreateFromReader(IDataReader reader, Type type, FieldAttributeInfoCollection fields, int level)
		{
			BusinessObject o=(BusinessObject)Activator.CreateInstance(type, true);
			
			// Beyond SelectDepth the object is returned with no properties set.
			if(level>SelectDepth)
				return o;
			
			foreach(FieldAttributeInfo field in fields)
			{
				if(field.IsForeignKey)
				{
					// The referenced object's columns came from the left join, so they are read
					// from the same reader row one level deeper.
					field.SetValue(o, CreateFromReader(reader, field.PropertyType, field.Fields, level+1));
				}
				else
				{
					try
					{
						// Expression holds the alias that GetSelectStatement gave a repeated
						// column name.
						string fieldname=field.Expression!=null?field.Expression:field.FieldName;

						object value=reader[fieldname];

						// Enum.Parse accepts both a member name and a numeric string.
						if(field.PropertyType.IsEnum && value.GetType()!=typeof(System.DBNull))
							value=Enum.Parse(field.PropertyType, value.ToString());

						if(value.GetType()!=typeof(System.DBNull))
							field.SetValue(o, value);
					}
					catch
					{
						// A failure on one column, such as a missing column or a failed
						// conversion, flags the object and moves on to the next field.
						o.IsIncomplete=true;
					}
				}
			}
			
			return o;
		}
		
		private string GetSelectStatement(BusinessObjectInfo objectinfo, string where, string orderby)
		{
			SelectBuilder sb=new SelectBuilder();

			sb.TableName=objectinfo.TableName;

			// An empty or null filter falls back to DefaultFilter; a null order becomes empty and
			// is then left out.
			sb.Where=string.IsNullOrEmpty(where)?objectinfo.DefaultFilter:where;
			sb.OrderBy=orderby??string.Empty;

			foreach(FieldAttributeInfo field in objectinfo.Fields)
			{
				if(field.IsForeignKey)
				{
					ForeignKeyAttribute fka=field.GetForeignKeyAttribute();

					sb.Join(fka.PrimaryTableName, fka.PrimaryFieldName, objectinfo.TableName, fka.FieldName);

					foreach(FieldAttributeInfo fkfield in field.Fields)
					{
						// Example: after "[Order].[Id]" is added, the joined "[Customer].[Id]"
						// gets the next alias, such as "Expr0".
						if(sb.ContainsField(fkfield.FieldName))
							fkfield.Expression=sb.NewExpression();

						sb.AddField(fka.PrimaryTableName, fkfield.FieldName, fkfield.Expression);
					}
				}
				else
				{
					if(sb.ContainsField(field.FieldName))
						field.Expression=sb.NewExpression();

					sb.AddField(objectinfo.TableName, field.FieldName, field.Expression);
				}
			}

			return sb.ToString();
		}

		public T SelectOne<T>(object value) where T : BusinessObject
		{
			string wherestatement=null;
			
			Type type=typeof(T);
			
			TableAttribute tableattribute=TableAttribute.GetAttribute(type);
			
			if(tableattribute!=null)
			{
				// The first public property carrying PrimaryKeyAttribute, in reflection order,
				// decides the key.
				PropertyInfo[] pia=type.GetProperties(BindingFlags.Instance|BindingFlags.Public);
			
				for(int i=0; i<pia.Length; i++)
				{
					PrimaryKeyAttribute[] pka=(PrimaryKeyAttribute[])pia[i].GetCustomAttributes(typeof(PrimaryKeyAttribute), false);
				
					if(pka.Length>0)
					{
						// String and char keys are quoted with Function.SingleQuote; other types
						// go through QueryFieldCollection.
						if(pia[i].PropertyType==typeof(string) || pia[i].PropertyType==typeof(System.Char))
							wherestatement="["+tableattribute.TableName+"].["+pka[0].FieldName+"]="+Function.SingleQuote(value.ToString());
						else
						{
							QueryFieldCollection key=new QueryFieldCollection();
							key.Add(pka[0].FieldName, value);
							wherestatement="["+tableattribute.TableName+"]."+key.GetNamesAndValues("");
						}
						
						break;
					}
				}
			}
			else
			{
				throw new ArgumentException("The Table attribute was not found on the object", "value");
			}
			
			// If no key property was found, wherestatement stays null, Select applies
			// DefaultFilter, and the first row returned is used.
			T[] objects=Select<T>(wherestatement);
			
			if(objects.Length>0)
				return objects[0];
			else
				return null;
		}
		
		public int SelectDepth
		{
			get { return selectdepth; }
			set { selectdepth=value; }
		}
		
		int selectdepth=0;

		public T[] Select<T>() where T : BusinessObject
		{
			return Select<T>(null, null);
		}

		public T[] Select<T>(string where) where T : BusinessObject
		{
			return Select<T>(where, null);
		}
		
		public T[] Select<T>(string where, string orderby) where T : BusinessObject
		{
			OnTrace("Select<"+typeof(T)+">("+(where??"null")+","+(orderby??"null")+")");
			
			BusinessObjectInfo objectinfo=new BusinessObjectInfo(typeof (T));

			// The statement is built first because building it assigns the aliases that
			// CreateFromReader reads.
			string statement=GetSelectStatement(objectinfo, where, orderby);

			List<T> list=new List<T>();

			// The using block disposes the reader even if building an object throws.
			using (IDataReader reader=QueryReader(statement))
			{
				while(reader.Read())
					list.Add((T)CreateFromReader(reader, typeof(T), objectinfo.Fields, 0));
			}

			return list.ToArray();
		}
		
		public string GetSelectStatement<T>(string where, string orderby) where T : BusinessObject
		{
			BusinessObjectInfo objectinfo=new BusinessObjectInfo(typeof (T));
			return GetSelectStatement(objectinfo, where, orderby);
		}
		
		public string GetSelectStatement<T>(string where) where T : BusinessObject
		{
			BusinessObjectInfo objectinfo=new BusinessObjectInfo(typeof (T));
			return GetSelectStatement(objectinfo, where, null);
		}
		
		public string GetSelectStatement<T>() where T : BusinessObject
		{
			BusinessObjectInfo objectinfo=new BusinessObjectInfo(typeof (T));
			return GetSelectStatement(objectinfo, null, null);
		}

		public void Save(BusinessObject o)
		{
			// The first TableAttribute found, inherited ones included, names the table.
			TableAttribute[] a=(TableAttribute[])o.GetType().GetCustomAttributes(typeof(TableAttribute), true);
			if(a.Length>0)
				SaveObjectSql(o, a[0]);
			else
				throw new Exception("The specified object does not contain the TableAttribute custom attribute.");
		}
        
        public void Save(IEnumerable<BusinessObject> objects)
        {
            // Saves one object at a time with no transaction of its own; an exception stops the
            // loop, and earlier saves remain unless the caller rolls back a transaction begun
            // beforehand.
            foreach (BusinessObject o in objects)
                Save(o);
        }
	}
}
