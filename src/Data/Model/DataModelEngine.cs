/*
 * Turns an XmlDataModel into T-SQL and reads an existing SQL Server database back into one.
 * Analyze chooses between GenerateScript, which builds a full creation script, and AnalyzeCompare,
 * which queries the catalog and emits only additions and widening changes. Both write objects in a
 * fixed phase order, with the model's scripts inserted at each XmlScriptContext point.
 * SqlStringBuilder ends each statement with a GO line, and ExecuteScript splits the text on those
 * lines and runs each batch. The GetStatement overloads and Format helpers serve both generators,
 * and the GetExisting methods feed both Extract and the comparison.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.IO;
using System.Data.SqlTypes;

namespace Syvidex.Data.Model
{
	public class DataModelEngine : Database 
	{
		public DataModelEngine(SqlConnection conn) : base(conn)
		{
		}

		/// <summary>
		/// If the named database exists, a diff script is built, otherwise a full creation script;
		/// the diff can be an empty string when nothing needs to change.
		/// </summary>
		public string Analyze(XmlDataModel model, string databasename)
		{
			if (DatabaseExists(databasename))
				return AnalyzeCompare(model, databasename);
			else
				return GenerateScript(model, databasename);
		}

		/// <summary>
		/// Collects lines into a batch until it meets a line beginning with GO, then runs the
		/// batch, so only text closed by such a line is executed. A GO line ending in --OPT, as
		/// SqlStringBuilder.AppendOpt writes, marks a batch whose failure is swallowed; any other
		/// failure is rethrown and the remaining batches are not run.
		/// </summary>
		public void ExecuteScript(string script)
		{
			StringBuilder stmt = new StringBuilder();

			using (StringReader reader = new StringReader(script))
			{
				string s;
				while ((s = reader.ReadLine()) != null)
				{
					if (s.StartsWith("GO"))
					{
						bool optional = s.EndsWith("--OPT");
						string statement = stmt.ToString();
						stmt.Length = 0;
						try
						{
							Execute(statement);
						}
						catch
						{
							if (!optional)
								throw;
						}
					}
					else
					{
						stmt.AppendLine(s);
					}
				}
			}
		}

		/// <summary>
		/// Every table is created before any primary or foreign key is added, so a foreign key can
		/// reference a table declared later in the model; triggers and procedures follow the
		/// constraints. Each statement gets its own GO, so ExecuteScript runs it as a separate
		/// batch.
		/// </summary>
		public static string GenerateScript(XmlDataModel model, string databasename)
		{
			SqlStringBuilder sb = new SqlStringBuilder();

			// The script begins with CREATE DATABASE, so it targets a server where the database
			// does not yet exist, which is the case Analyze sends here.
			sb.AppendLineWithGo("CREATE DATABASE [{0}]", databasename);
			sb.AppendLineWithGo("USE [{0}]", databasename);

			foreach (XmlScript script in model.GetScripts(XmlScriptContext.First))
				sb.AppendLineWithGo(script.Statement);

			foreach (XmlTable table in model.Tables)
				sb.AppendLineWithGo(GetStatement(table));

			foreach (XmlScript script in model.GetScripts(XmlScriptContext.AfterTables))
				sb.AppendLineWithGo(script.Statement);

			foreach (XmlTable table in model.Tables)
			{
				if (table.PrimaryKey != null)
					sb.AppendLineWithGo(GetStatement(table.PrimaryKey, table));
			}

			foreach (XmlTable table in model.Tables)
			{
				foreach (XmlForeignKey key in table.ForeignKeys)
					sb.AppendLineWithGo(GetStatement(key, table));
			}

			foreach (XmlScript script in model.GetScripts(XmlScriptContext.AfterConstraints))
				sb.AppendLineWithGo(script.Statement);

			foreach (XmlTable table in model.Tables)
			{
				foreach (XmlTrigger trigger in table.Triggers)
					sb.AppendLineWithGo(GetStatement(trigger, table));
			}

			foreach (XmlScript script in model.GetScripts(XmlScriptContext.AfterTriggers))
				sb.AppendLineWithGo(script.Statement);

			foreach (XmlProcedure proc in model.Procedures)
				sb.AppendLineWithGo(GetStatement(proc));

			foreach (XmlScript script in model.GetScripts(XmlScriptContext.AfterFunctions))
				sb.AppendLineWithGo(script.Statement);

			foreach (XmlScript script in model.GetScripts(XmlScriptContext.AfterProcedures))
				sb.AppendLineWithGo(script.Statement);

			foreach (XmlScript script in model.GetScripts(XmlScriptContext.Last))
				sb.AppendLineWithGo(script.Statement);

			return sb.ToString();
		}

		/// <summary>
		/// Only tables, fields, primary keys and foreign keys are read back; triggers, procedures
		/// and scripts are not.
		/// </summary>
		public XmlDataModel Extract(string databasename)
		{
			Use(databasename);

			XmlDataModel model = new XmlDataModel();

			// With includeSchema true each name is "schema.table", e.g. "dbo.Orders", and that
			// same string is passed to the field and key queries.
			foreach (string tablename in GetExistingTables(true))
			{
				XmlTable table = model.AddTable(tablename);
				table.Fields.AddRange(GetExistingFields(table.Name));
				table.PrimaryKey = GetExistingPrimaryKey(table.Name);
				table.ForeignKeys.AddRange(GetExistingForeignKeys(table.Name));
			}

			return model;
		}

		private string AnalyzeCompare(XmlDataModel model, string databasename)
		{
			SqlStringBuilder sb = new SqlStringBuilder();

			// The USE line is written and Modified is then reset, so a script holding nothing but
			// USE counts as no change and the method returns an empty string.
			sb.AppendLineWithGo("USE [{0}]", databasename);
			sb.Modified = false;
			Use(databasename);

			foreach (XmlScript script in model.GetScripts(XmlScriptContext.First))
				sb.AppendLineWithGo(script.Statement);

			// Bare names without schema are listed, and List.Contains compares them
			// case-sensitively with the model's table names.
			List<string> existingTables = GetExistingTables(false);

			foreach (XmlTable table in model.Tables)
			{
				if (existingTables.Contains(table.Name))
				{
					List<XmlField> existingFields = GetExistingFields(table.Name);
					foreach (XmlField field in table.Fields)
					{
						// Columns are matched by name ignoring case; a model column with no match
						// is added with ALTER TABLE ADD.
						XmlField existingField = GetField(existingFields, field.Name);
						if (existingField == null)
						{
							sb.AppendLineWithGo("ALTER TABLE {0} ADD {1}", FormatObjectSchemaAndName(table), GetStatement(field));
						}
						else
						{
							bool nameChanged = false;	//not supported at this time
							// Only widening is detected: a larger size, or a NOT NULL column
							// becoming nullable. E.g. existing nvarchar(50) against model size 100
							// gives sizeChanged true; narrowing, making a column NOT NULL and type
							// changes are never scripted.
							bool sizeChanged = existingField.Size < field.Size;
							bool nullChanged = !existingField.Nullable && field.Nullable;
							// Columns with a model default are skipped, and the ALTER COLUMN is
							// closed with AppendOpt so ExecuteScript ignores its failure.
							if ((nameChanged || nullChanged || sizeChanged) && string.IsNullOrEmpty(field.DefaultValue))
							{
								sb.AppendLine("ALTER TABLE {0} ALTER COLUMN {1}", FormatObjectSchemaAndName(table), GetStatement(field));
								sb.AppendOpt();
							}
						}
					}

					// A primary key is added only when the table has none; an existing key is not
					// compared with the model's.
					XmlPrimaryKey existingPrimaryKey = GetExistingPrimaryKey(table.Name);
					if (table.PrimaryKey != null && existingPrimaryKey == null)
					{
						if (string.IsNullOrEmpty(table.PrimaryKey.Name))
							table.PrimaryKey.Name = "PK_" + table.Name;
						sb.AppendLineWithGo("ALTER TABLE {0} ADD CONSTRAINT [{1}] PRIMARY KEY ({2})", FormatObjectSchemaAndName(table),
							table.PrimaryKey.Name, FormatFieldNames(table.PrimaryKey.Fields, true, true));
					}
				}
				else
				{
					// Missing tables are created together with their primary key here; their
					// foreign keys are added in the next pass with all the others.
					sb.AppendLineWithGo(GetStatement(table));
					if (table.PrimaryKey != null)
						sb.AppendLineWithGo(GetStatement(table.PrimaryKey, table));
				}
			}

			foreach (XmlScript script in model.GetScripts(XmlScriptContext.AfterTables))
				sb.AppendLineWithGo(script.Statement);

			foreach (XmlTable table in model.Tables)
			{
				foreach (XmlForeignKey key in table.ForeignKeys)
				{
					// The default name is stored on the model key before the existence check, so
					// the check and the emitted constraint use the same name. E.g. table Orders,
					// field CustomerId, primary table Customers and field Id give
					// FK_OrdersCustomerId_CustomersId.
					if (string.IsNullOrEmpty(key.Name))
						key.Name = string.Format("FK_{0}{1}_{2}{3}", table.Name, FormatFieldNames(key.Fields, false, false),
							key.PrimaryTable, FormatFieldNames(key.PrimaryFields, false, false));

					// Foreign keys are matched only by name; an existing key with other columns is
					// left as it is.
					if (!ObjectExists(key.Name))
						sb.AppendLineWithGo(GetStatement(key, table));
				}
			}

			foreach (XmlScript script in model.GetScripts(XmlScriptContext.AfterConstraints))
				sb.AppendLineWithGo(script.Statement);

			foreach (XmlTable table in model.Tables)
			{
				foreach (XmlTrigger trigger in table.Triggers)
				{
					// Triggers are named <table>_<trigger> in the database, and ALTER is chosen
					// when that object exists so the script can run again. Because every trigger
					// and procedure is always emitted, a model with any of them never yields an
					// empty result.
					string name = table.Name + "_" + trigger.Name;
					sb.AppendLine("{0} trigger [{1}_{2}] on {3}", ObjectExists(name) ? "ALTER" : "CREATE", table.Name, trigger.Name, FormatObjectSchemaAndName(table));
					sb.AppendLineWithGo(trigger.Statement.TrimEnd());
				}
			}

			foreach (XmlScript script in model.GetScripts(XmlScriptContext.AfterTriggers))
				sb.AppendLineWithGo(script.Statement);

			foreach (XmlProcedure proc in model.Procedures)
			{
				// Existence is checked on the bare procedure name while the header uses the
				// schema-qualified form.
				sb.AppendLine("{0} PROCEDURE {1}", ObjectExists(proc.Name) ? "ALTER" : "CREATE", FormatObjectSchemaAndName(proc));
				sb.AppendLineWithGo(proc.Statement.TrimEnd());
			}

			foreach (XmlScript script in model.GetScripts(XmlScriptContext.AfterFunctions))
				sb.AppendLineWithGo(script.Statement);

			foreach (XmlScript script in model.GetScripts(XmlScriptContext.AfterProcedures))
				sb.AppendLineWithGo(script.Statement);

			foreach (XmlScript script in model.GetScripts(XmlScriptContext.Last))
				sb.AppendLineWithGo(script.Statement);

			// True when anything was appended after the reset, including any model script.
			if (sb.Modified)
				return sb.ToString();
			else
				return string.Empty;
		}

		private static string Indent(int length)
		{
			return string.Empty.PadRight(length, ' ');
		}

		/// <summary>
		/// Falls back to the dbo schema, e.g. an empty Schema and Name Orders give [dbo].[Orders].
		/// </summary>
		private static string FormatObjectSchemaAndName(XmlSchemaObject obj)
		{
			string schema = string.IsNullOrEmpty(obj.Schema) ? "dbo" : obj.Schema;
			return string.Format("[{0}].[{1}]", schema, obj.Name);
		}

		/// <summary>
		/// quote wraps each name in brackets and separate puts commas between names: ["A","B"]
		/// gives "[A],[B]" with both true and "AB" with both false, the form used inside generated
		/// constraint names.
		/// </summary>
		private static string FormatFieldNames(List<string> fields, bool quote, bool separate)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < fields.Count; i++)
			{
				if (quote) sb.Append("[");
				sb.Append(fields[i]);
				if (quote) sb.Append("]");
				if (separate) if (i < fields.Count - 1) sb.Append(",");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Only the text before the first space is matched, so "int identity" from sp_columns maps
		/// to Integer; any type not listed throws.
		/// </summary>
		private static XmlFieldDataType GetDataType(string name)
		{
			var parts = name.Split(' ');
			switch (parts[0])
			{
				case "bit":
					return XmlFieldDataType.Boolean;
				case "tinyint":
					return XmlFieldDataType.Byte;
				case "int":
					return XmlFieldDataType.Integer;
				case "bigint":
					return XmlFieldDataType.Long;
				case "float":
					return XmlFieldDataType.Double;
				case "nvarchar":
				case "varchar":
				case "nchar":
				case "char":
					return XmlFieldDataType.String;
				case "ntext":
				case "text":
					return XmlFieldDataType.Text;
				case "uniqueidentifier":
					return XmlFieldDataType.Guid;
				case "datetime":
					return XmlFieldDataType.DateTime;
				case "image":
					return XmlFieldDataType.Image;
				default:
					throw new Exception($"Data type name \"{name}\" not recognized.");
			}
		}

		/// <summary>
		/// Only String carries a size: GetExistingFields reads PRECISION just for such fields, and
		/// GetStatement(XmlField) writes it as the nvarchar length.
		/// </summary>
		private static bool IsSizeDataType(XmlFieldDataType type)
		{
			return type == XmlFieldDataType.String;

		}
		/// <summary>
		/// Returns null when no name matches.
		/// </summary>
		private static XmlField GetField(List<XmlField> fields, string name)
		{
			foreach (XmlField field in fields)
				if (field.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
					return field;
			return null;
		}

		/// <summary>
		/// Fields are joined with a comma and newline, and the closing parenthesis follows the last
		/// field on its line; the last field is found by reference comparison with the final list
		/// item.
		/// </summary>
		public static string GetStatement(XmlTable table)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(string.Format("CREATE TABLE {0} (", FormatObjectSchemaAndName(table)));
			foreach (XmlField field in table.Fields)
			{
				sb.Append(Indent(2) + GetStatement(field));
				if (field != table.Fields[table.Fields.Count - 1])
					sb.AppendLine(",");
			}
			sb.Append(")");
			return sb.ToString();
		}

		public static string GetStatement(XmlField field)
		{
			string typename;
			switch (field.Type)
			{
				case XmlFieldDataType.Boolean: typename = "[bit]"; break;
				case XmlFieldDataType.Byte: typename = "[tinyint]"; break;
				case XmlFieldDataType.Integer: typename = "[int]"; break;
				case XmlFieldDataType.Long: typename = "[bigint]"; break;
				case XmlFieldDataType.Double: typename = "[float]"; break;
				case XmlFieldDataType.Text: typename = "[ntext]"; break;
				// Every String field becomes nvarchar, so char and varchar columns read back by
				// GetExistingFields are written as nvarchar.
				case XmlFieldDataType.String: typename = "[nvarchar](" + field.Size + ")"; break;
				case XmlFieldDataType.DateTime: typename = "[datetime]"; break;
				case XmlFieldDataType.Guid: typename = "[uniqueidentifier]"; break;
				case XmlFieldDataType.Image: typename = "[image]"; break;
				default:
					throw new Exception("Unsupported data type \"" + field.Type + "\"");
			}
			// Produces "[Name] type [IDENTITY(1,1)] NULL|NOT NULL [DEFAULT (value)]", and Trim
			// drops the trailing space left when DefaultValue is null. E.g. a non-null String
			// Title of size 50 with no default gives "[Title] [nvarchar](50) NOT NULL".
			return string.Format("[{0}] {1} {2} {3}", field.Name, typename + (field.IsIdentity ? " IDENTITY(1,1)" : string.Empty), field.Nullable ? "NULL" : "NOT NULL", field.DefaultValue != null ? "DEFAULT (" + field.DefaultValue + ")" : "").Trim();
		}

		public static string GetStatement(XmlPrimaryKey key, XmlTable table)
		{
			// The default name is written back into the key, so later uses of the model see
			// PK_<table>.
			if (string.IsNullOrEmpty(key.Name))
				key.Name = "PK_" + table.Name;
			return string.Format("ALTER TABLE {0} ADD CONSTRAINT [{1}] PRIMARY KEY ({2})", FormatObjectSchemaAndName(table), key.Name, FormatFieldNames(key.Fields, true, true));
		}

		public static string GetStatement(XmlForeignKey key, XmlTable table)
		{
			// Same default name as AnalyzeCompare builds, also stored back in the key.
			if (string.IsNullOrEmpty(key.Name))
				key.Name = string.Format("FK_{0}{1}_{2}{3}", table.Name, FormatFieldNames(key.Fields, false, false), key.PrimaryTable, FormatFieldNames(key.PrimaryFields, false, false));

			return string.Format("ALTER TABLE {0} ADD CONSTRAINT [{1}] FOREIGN KEY ({2}) REFERENCES [{3}] ({4})", FormatObjectSchemaAndName(table), key.Name, FormatFieldNames(key.Fields, true, true), key.PrimaryTable, FormatFieldNames(key.PrimaryFields, true, true));
		}

		public static string GetStatement(XmlTrigger trigger, XmlTable table)
		{
			StringBuilder stmt = new StringBuilder();
			// Here the table is referenced without a schema, unlike in AnalyzeCompare.
			stmt.AppendLine(string.Format("CREATE TRIGGER [{0}_{1}] ON [{0}]", table.Name, trigger.Name));
			stmt.AppendLine(trigger.Statement);
			return stmt.ToString();
		}

		public static string GetStatement(XmlProcedure procedure)
		{
			StringBuilder stmt = new StringBuilder();
			stmt.AppendLine($"CREATE PROCEDURE [{procedure.Name}]");
			stmt.AppendLine(procedure.Statement);
			return stmt.ToString();
		}

		public List<string> GetExistingTables(bool includeSchema)
		{
			List<string> tables = new List<string>();

			// Only base tables are listed, so views are excluded, and sysdiagrams is skipped.
			using (var rdr = Query("SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'"))
			{
				while (rdr.Read())
				{
					if (rdr.GetString("TABLE_NAME") != "sysdiagrams")
					{
						string tablename = string.Empty;
						if (includeSchema)
							tablename = rdr.GetString("TABLE_SCHEMA") + ".";
						tablename += rdr.GetString("TABLE_NAME");
						tables.Add(tablename);
					}
				}
			}
			return tables;
		}

		/// <summary>
		/// Returns a list of field definitions of the specified table.
		/// </summary>
		/// <param name="tablename"></param>
		/// <returns></returns>
		public List<XmlField> GetExistingFields(string tablename)
		{
			List<XmlField> fields = new List<XmlField>();

			using (var rdr = Query("sp_columns @table_name={0}", Function.SingleQuote(tablename)))
			{
				while (rdr.Read())
				{
					XmlField field = new XmlField();
					field.Name = rdr.GetString("COLUMN_NAME");
					field.Type = GetDataType(rdr.GetString("TYPE_NAME"));
					// NULLABLE is numeric, and any value above zero counts as nullable.
					field.Nullable = rdr.GetInteger("NULLABLE") > 0;
					// sp_columns reports identity columns with a TYPE_NAME ending in "identity",
					// which GetDataType strips before matching.
					if (rdr.GetString("TYPE_NAME").EndsWith("identity"))
						field.IsIdentity = true;
					if (IsSizeDataType(field.Type))
						field.Size = rdr.GetInteger("PRECISION");
					// A null COLUMN_DEF leaves DefaultValue unassigned here; otherwise its text is
					// copied as is.
					if (!rdr.IsNull("COLUMN_DEF"))
						field.DefaultValue = rdr.GetString("COLUMN_DEF");
					fields.Add(field);
				}
			}
			return fields;
		}

		/// <summary>
		/// Returns null when sp_pkeys gives no rows; the name comes from the first row, and each
		/// row adds one column in the order read.
		/// </summary>
		public XmlPrimaryKey GetExistingPrimaryKey(string tablename)
		{
			XmlPrimaryKey key = null;

			using (var rdr = Query("sp_pkeys @table_name={0}", Function.SingleQuote(tablename)))
			{
				while (rdr.Read())
				{
					if (key == null)
					{
						key = new XmlPrimaryKey();
						key.Name = rdr.GetString("PK_NAME");
					}
					key.Fields.Add(rdr.GetString("COLUMN_NAME"));
				}
			}

			return key;
		}

		public List<XmlForeignKey> GetExistingForeignKeys(string tablename)
		{
			List<XmlForeignKey> keys = new List<XmlForeignKey>();
			XmlForeignKey key = null;

			// Rows are grouped by FK_NAME as they arrive: a new key starts whenever the name
			// differs from the previous row's, so rows of one key must be adjacent; each row adds
			// one column pair to both field lists.
			using (var rdr = Query("sp_fkeys @fktable_name={0}", Function.SingleQuote(tablename)))
			{
				while (rdr.Read())
				{
					string name = rdr.GetString("FK_NAME");
					if (key == null || key.Name != name)
					{
						key = new XmlForeignKey();
						key.Name = name;
						key.PrimaryTable = rdr.GetString("PKTABLE_NAME");
						keys.Add(key);
					}
					key.PrimaryFields.Add(rdr.GetString("PKCOLUMN_NAME"));
					key.Fields.Add(rdr.GetString("FKCOLUMN_NAME"));
				}
			}
			return keys;
		}

		public bool ObjectExists(string name)
		{
			// True when object_id resolves the name to a row in sysobjects, whatever kind of
			// object it is.
			using (var rdr = Query("select [name] from [sysobjects] where [id] = object_id({0})", Function.SingleQuote(name)))
			{
				return rdr.Read();
			}
		}
	}
}
