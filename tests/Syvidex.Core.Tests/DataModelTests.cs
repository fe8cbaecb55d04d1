/*
 * Checks SQL text that is produced without a server. It covers the CREATE script DataModelEngine
 * writes from an XmlDataModel, single column definitions, the SELECT that DataLayerEngine builds
 * for an attributed business object, and the INSERT and UPDATE text of QueryBuilder. Customer,
 * Invoice and Visit map classes to tables through attributes, and DatabaseTests reuses them and
 * CreateModel against a live server. CreateModel builds two tables joined by a foreign key, and
 * the script test adds a trigger, a procedure and scripts to it.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Syvidex.Data;
using Syvidex.Data.Model;
using Xunit;

namespace Syvidex.Core.Tests
{
	[Table("Customer")]
	public class Customer : BusinessObject
	{
		[PrimaryKey("ID", AutoIncrement = true)]
		public int ID { get; set; }

		[Field("Name")]
		public string Name { get; set; }

		[Field("Active")]
		public bool Active { get; set; }
	}

	/// <summary>
	/// DefaultFilter is added to every Invoice select that gives no filter of its own;
	/// DatabaseTests shows an explicit filter replacing it.
	/// </summary>
	[Table("Invoice", DefaultFilter = "[Invoice].[Amount]>0")]
	public class Invoice : BusinessObject
	{
		[PrimaryKey("ID", AutoIncrement = true)]
		public int ID { get; set; }

		[ForeignKey("CustomerID", "Customer", "ID")]
		public Customer Customer { get; set; }

		[Field("Amount")]
		public double Amount { get; set; }
	}

	/// <summary>
	/// Visit has a DateTime primary key with no auto-increment and an enum field; DatabaseTests
	/// uses it to check saves and lookups by such a key.
	/// </summary>
	[Table("Visit")]
	public class Visit : BusinessObject
	{
		[PrimaryKey("Day")]
		public DateTime Day { get; set; }

		[ForeignKey("CustomerID", "Customer", "ID")]
		public Customer Customer { get; set; }

		[Field("Note")]
		public string Note { get; set; }

		[Field("Kind")]
		public DayOfWeek Kind { get; set; }
	}

	public class DataModelTests
	{
		internal static XmlDataModel CreateModel()
		{
			XmlDataModel model = new XmlDataModel();
			XmlTable customer = model.AddTable("Customer");
			customer.Fields.Add(new XmlField { Name = "ID", Type = XmlFieldDataType.Integer, IsIdentity = true });
			customer.Fields.Add(new XmlField { Name = "Name", Type = XmlFieldDataType.String, Size = 50, DefaultValue = "'none'" });
			customer.Fields.Add(new XmlField { Name = "Active", Type = XmlFieldDataType.Boolean, Nullable = true });
			customer.PrimaryKey = new XmlPrimaryKey();
			customer.PrimaryKey.Fields.Add("ID");
			// This table is written with a schema while Customer has none, yet the script names
			// both [dbo], so a bare name gets dbo.
			XmlTable invoice = model.AddTable("dbo.Invoice");
			invoice.Fields.Add(new XmlField { Name = "ID", Type = XmlFieldDataType.Integer, IsIdentity = true });
			invoice.Fields.Add(new XmlField { Name = "CustomerID", Type = XmlFieldDataType.Integer });
			invoice.Fields.Add(new XmlField { Name = "Amount", Type = XmlFieldDataType.Double, Nullable = true });
			invoice.PrimaryKey = new XmlPrimaryKey();
			invoice.PrimaryKey.Fields.Add("ID");
			// The key names only the primary table, and the script's REFERENCES clause uses
			// [Customer] without a schema.
			XmlForeignKey key = new XmlForeignKey { PrimaryTable = "Customer" };
			key.Fields.Add("CustomerID");
			key.PrimaryFields.Add("ID");
			invoice.ForeignKeys.Add(key);
			return model;
		}

		[Fact]
		public void GenerateScriptWritesEachStatementOnceInOrder()
		{
			XmlDataModel model = CreateModel();
			model.Tables[0].Triggers.Add(new XmlTrigger { Name = "Audit", Statement = "FOR INSERT AS SELECT 1" });
			model.Procedures.Add(new XmlProcedure { Name = "Clean", Statement = "AS DELETE FROM [Invoice]" });
			// The scripts are added out of order, so the generator must place each one by its
			// Context and not by its list position.
			model.Scripts.Add(new XmlScript { Context = XmlScriptContext.Last, Statement = "PRINT 'last'" });
			model.Scripts.Add(new XmlScript { Context = XmlScriptContext.First, Statement = "PRINT 'first'" });
			model.Scripts.Add(new XmlScript { Context = XmlScriptContext.AfterTables, Statement = "PRINT 'tables'" });
			model.Scripts.Add(new XmlScript { Context = XmlScriptContext.AfterFunctions, Statement = "PRINT 'functions'" });

			StringWriter xml = new StringWriter();
			new XmlSerializer(typeof(XmlDataModel)).Serialize(xml, model);
			// The XmlSerializer round trip gives a copy. The last assertion needs its script to
			// match the original's, so every part of the model must survive serialization.
			XmlDataModel copy = (XmlDataModel)new XmlSerializer(typeof(XmlDataModel)).Deserialize(new StringReader(xml.ToString()));

			string script = DataModelEngine.GenerateScript(model, "Shop");
			string[] order = {
				"CREATE DATABASE [Shop]", "USE [Shop]", "PRINT 'first'",
				"CREATE TABLE [dbo].[Customer] (", "[Name] [nvarchar](50) NOT NULL DEFAULT ('none'),", "[Active] [bit] NULL)",
				"CREATE TABLE [dbo].[Invoice]", "PRINT 'tables'",
				"ALTER TABLE [dbo].[Customer] ADD CONSTRAINT [PK_Customer] PRIMARY KEY ([ID])",
				"ALTER TABLE [dbo].[Invoice] ADD CONSTRAINT [PK_Invoice] PRIMARY KEY ([ID])",
				"ALTER TABLE [dbo].[Invoice] ADD CONSTRAINT [FK_InvoiceCustomerID_CustomerID] FOREIGN KEY ([CustomerID]) REFERENCES [Customer] ([ID])",
				"CREATE TRIGGER [Customer_Audit] ON [Customer]", "CREATE PROCEDURE [Clean]", "PRINT 'functions'", "PRINT 'last'" };
			// Each expected fragment must occur exactly once (first and last index agree) and
			// after the previous one. This fixes the order: database, First scripts, tables,
			// AfterTables, keys, triggers, procedures, AfterFunctions, Last.
			int position = -1;
			foreach (string statement in order)
			{
				int index = script.IndexOf(statement);
				Assert.True(index > position, statement);
				Assert.Equal(index, script.LastIndexOf(statement));
				position = index;
			}
			// Counts lines holding only GO, allowing a trailing \r when the output uses CRLF.
			Assert.Equal(13, Regex.Matches(script, @"^GO\r?$", RegexOptions.Multiline).Count);
			Assert.Equal(script, DataModelEngine.GenerateScript(copy, "Shop"));
		}

		[Fact]
		public void UnsupportedFieldTypeThrows()
		{
			// Nullable fields end in NULL; a field of type None has no SQL type and throws.
			Assert.Equal("[Photo] [image] NULL", DataModelEngine.GetStatement(new XmlField { Name = "Photo", Type = XmlFieldDataType.Image, Nullable = true }));
			Assert.Throws<Exception>(() => DataModelEngine.GetStatement(new XmlField { Name = "Photo", Type = XmlFieldDataType.None }));
		}

		[Fact]
		public void SelectStatementJoinsForeignKeysAndNamesClashingColumns()
		{
			DataLayerEngine engine = new DataLayerEngine("Data Source=localhost");
			// Customer's ID clashes with Invoice's, so it gets the alias Expr0. The join is left,
			// so invoices without a customer still come back, and the DefaultFilter ends the where
			// clause.
			Assert.Equal("select [Invoice].[ID],Expr0=[Customer].[ID],[Customer].[Name],[Customer].[Active],[Invoice].[Amount] from [Invoice] left join [Customer] on [Customer].[ID]=[Invoice].[CustomerID]  where [Invoice].[Amount]>0",
				engine.GetSelectStatement<Invoice>());
			// A given filter and order are appended after the join.
			Assert.EndsWith("[Invoice].[CustomerID]  where [Invoice].[ID]=2 order by [Invoice].[ID]", engine.GetSelectStatement<Invoice>("[Invoice].[ID]=2", "[Invoice].[ID]"));
		}

		[Fact]
		public void QueryBuilderStatements()
		{
			QueryBuilder builder = new QueryBuilder("dbo.Item");
			builder.Fields.Add("Name", "O'Neil");
			builder.Fields.Add("Count", 3);
			builder.Fields.Add("Big", (object)3000000000u);
			builder.Fields.Add("Price", 2.5);
			builder.Fields.Add("Active", true);
			builder.Fields.Add("Day", new DateTime(2024, 5, 6));
			builder.Fields.Add("Time", new DateTime(2024, 5, 6, 7, 8, 9));
			builder.Fields.Add("Note", (object)null);
			builder.Fields.Add("Empty", new DateTime());
			// Strings are quoted with doubled apostrophes, and true becomes 1. A midnight DateTime
			// is written as a date and any other DateTime in ISO form with T, while both null and
			// default(DateTime) become NULL.
			Assert.Equal("insert [dbo].[Item] ([Name],[Count],[Big],[Price],[Active],[Day],[Time],[Note],[Empty]) values ('O''Neil',3,3000000000,2.5,1,'2024-05-06','2024-05-06T07:08:09',NULL,NULL)", builder.GetInsertStatement());
			// Each Wheres entry becomes [name]=value in the update's where clause.
			builder.Wheres.Add("ID", 7);
			Assert.StartsWith("update [dbo].[Item] set [Name]='O''Neil',[Count]=3,", builder.GetUpdateStatement());
			Assert.EndsWith(",[Empty]=NULL where [ID]=7", builder.GetUpdateStatement());

			// A builder with no fields cannot build an insert, and one made without a table name
			// or wheres cannot build an update.
			Assert.Throws<Exception>(() => new QueryBuilder("Item").GetInsertStatement());
			QueryBuilder untitled = new QueryBuilder();
			untitled.Fields.Add("Name", "x");
			Assert.Throws<Exception>(() => untitled.GetUpdateStatement());
		}
	}
}
