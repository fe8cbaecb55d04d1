/*
 * Plain object model of a database schema: tables with fields, a primary key, foreign keys and
 * triggers, plus stored procedures and scripts tagged with a context. The constructors create each
 * list-typed property empty, so callers can add to it at once, though the setters can still
 * replace a list with null. GetScripts filters the scripts by context, and AddTable splits a
 * dotted name into schema and table name.
 */
using System.Collections.Generic;

namespace Syvidex.Data.Model
{
	public class XmlSchemaObject
	{
		public string Name { get; set; }
		public string Schema { get; set; }
	}

	public class XmlTable : XmlSchemaObject
	{
		public XmlTable()
		{
			Fields = new List<XmlField>();
			ForeignKeys = new List<XmlForeignKey>();
			Triggers = new List<XmlTrigger>();
		}

		public List<XmlField> Fields { get; set; }
		/// <summary>
		/// The constructor does not create a primary key, so this stays null until it is set.
		/// </summary>
		public XmlPrimaryKey PrimaryKey { get; set; }
		public List<XmlForeignKey> ForeignKeys { get; set; }
		public List<XmlTrigger> Triggers { get; set; }
	}

	public class XmlField
	{
		public string Name { get; set; }
		public XmlFieldDataType Type { get; set; }
		public int Size { get; set; }
		public bool Nullable { get; set; }
		public bool IsIdentity { get; set; }
		public string DefaultValue { get; set; }
	}

	public class XmlPrimaryKey
	{
		public XmlPrimaryKey()
		{
			Fields = new List<string>();
		}

		public string Name { get; set; }
		public List<string> Fields { get; set; }
	}

	public class XmlForeignKey
	{
		public XmlForeignKey()
		{
			Fields = new List<string>();
			PrimaryFields = new List<string>();
		}

		public string Name { get; set; }
		public List<string> Fields { get; set; }
		public string PrimaryTable { get; set; }
		public List<string> PrimaryFields { get; set; }
	}

	public class XmlTrigger
	{
		public string Name { get; set; }
		public string Statement { get; set; }
	}

	public class XmlProcedure : XmlSchemaObject
	{
		public string Statement { get; set; }
	}

	public class XmlScript
	{
		public XmlScriptContext Context { get; set; }
		public string Statement { get; set; }
	}

	public class XmlDataModel
	{
		public XmlDataModel()
		{
			Tables = new List<XmlTable>();
			Procedures = new List<XmlProcedure>();
			Scripts = new List<XmlScript>();
		}

		public List<XmlTable> Tables { get; set; }
		public List<XmlProcedure> Procedures { get; set; }
		public List<XmlScript> Scripts { get; set; }

		public List<XmlScript> GetScripts(XmlScriptContext context)
		{
			// FindAll returns a new list, which is empty when no script has that context.
			return Scripts.FindAll(script => script.Context == context);
		}

		public XmlTable AddTable(string name)
		{
			XmlTable table = new XmlTable();
			// Only the first dot splits the name, so 'dbo.Orders' gives schema 'dbo' and name
			// 'Orders', and 'a.b.c' gives schema 'a' and name 'b.c'. With no dot, IndexOf gives
			// -1, Schema stays null and Substring(0) keeps the whole name.
			int dot = name.IndexOf('.');
			if (dot > -1)
				table.Schema = name.Substring(0, dot);
			table.Name = name.Substring(dot + 1);
			Tables.Add(table);
			return table;
		}
	}
}
