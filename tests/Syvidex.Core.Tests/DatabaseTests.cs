/*
 * Runs the data classes against a SqlServerStandIn reached through SqlClient. Database handles raw
 * statements and readers, DataLayerEngine handles transactions, tracing and errors, and
 * DataModelEngine with DataLayerEngine handles schema analysis, extraction and business object
 * saves. xUnit builds a new instance for each test, so each test gets its own server and disposes
 * it through Dispose. Connections are opened inside try and closed in finally, so a failed
 * assertion still releases them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Syvidex.Data;
using Syvidex.Data.Model;
using Syvidex.Stubs;
using Xunit;

namespace Syvidex.Core.Tests
{
	public class DatabaseTests : IDisposable
	{
		private SqlServerStandIn server = new SqlServerStandIn(0);

		public void Dispose()
		{
			server.Dispose();
		}

		private string ConnectionString
		{
			// Points SqlClient at the server's Port on the loopback address, with encryption
			// turned off.
			get { return "Data Source=127.0.0.1," + server.Port + ";User ID=sa;Password=x;Encrypt=false"; }
		}

		[Fact]
		public void ExecuteAndQuery()
		{
			Database db = new Database(new SqlConnection(ConnectionString));
			try
			{
				List<string> statements = new List<string>();
				// Every executed statement is recorded, so the test can check the text that Use
				// sends.
				db.ExecuteStatement += (s, e) => statements.Add(e.Statement);
				db.Open();
				Assert.True(db.GetServerVersion().Major >= 9);
				Assert.False(db.DatabaseExists("Shop"));
				// The format argument fills {0}, giving CREATE DATABASE [Shop]; the lookup then
				// succeeds with lower-case shop, so DatabaseExists does not depend on case here.
				db.Execute("CREATE DATABASE [{0}]", "Shop");
				Assert.True(db.DatabaseExists("shop"));
				db.Use("Shop");
				db.Execute("CREATE TABLE [Item] ([ID] [int] NOT NULL, [Name] [nvarchar](20) NULL, [Price] [float] NULL)");
				db.Execute("insert [Item] ([ID],[Name],[Price]) values (1,'Pen',2.5)");
				db.Execute("insert [Item] ([ID],[Name],[Price]) values (2,NULL,NULL)");
				using (IQueryReader q = db.Query("select * from [Item] order by [ID]"))
				{
					Assert.True(q.Read());
					Assert.Equal("Pen", q.GetString("Name"));
					Assert.Equal(1, q.GetInteger("ID"));
					Assert.Equal(2.5, q.GetDouble("Price"));
					Assert.True(q.Read());
					Assert.True(q.IsNull("Name"));
					// A NULL column reads as an empty string through GetString, so IsNull is the
					// way to tell the two apart.
					Assert.Equal("", q.GetString("Name"));
					Assert.False(q.Read());
				}
				Assert.Equal(2, db.QueryScalar("select count(*) from [Item]"));
				Assert.Contains("use [Shop]", statements);
			}
			finally
			{
				db.Close();
			}
		}

		[Fact]
		public void TransactionsFillTraceAndErrors()
		{
			DataLayerEngine db = new DataLayerEngine(ConnectionString);
			try
			{
				List<string> trace = new List<string>();
				db.Trace += (s, e) => trace.Add(e.Message);
				db.Open();
				db.Execute("CREATE TABLE [Log] ([Text] [nvarchar](20) NULL, [Day] [datetime] NULL, [Done] [bit] NULL)");
				// The rolled-back insert of 'lost' is gone and only the committed row remains,
				// which is why the table has one row.
				db.BeginTransaction();
				db.Execute("insert [Log] ([Text]) values ('lost')");
				db.RollbackTransaction();
				db.BeginTransaction();
				db.Execute("insert [Log] ([Text],[Day],[Done]) values ('kept','2024-05-06T07:08:09',1)");
				db.CommitTransaction();
				// A second commit with no open transaction throws InvalidOperationException.
				Assert.Throws<InvalidOperationException>(() => db.CommitTransaction());
				// Fill gives the columns their .NET types, so the datetime and bit values compare
				// equal to a DateTime and true.
				DataTable table = new DataTable();
				using (IQueryReader q = db.Query("select * from [Log]"))
					q.Fill(table);
				Assert.Equal(1, table.Rows.Count);
				Assert.Equal("kept", table.Rows[0]["Text"]);
				Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), table.Rows[0]["Day"]);
				Assert.Equal(true, table.Rows[0]["Done"]);
				Assert.Throws<SqlException>(() => db.Execute("insert [Missing] ([Text]) values ('x')"));
				// This test's database has no Customer table, so selecting the business object
				// fails on the server.
				Assert.Throws<SqlException>(() => db.Select<Customer>());
				// Nothing is traced until EnableTracing is set. After that, the failed Select
				// still leaves one message naming the type and its two null arguments.
				Assert.Empty(trace);
				db.EnableTracing = true;
				Assert.Throws<SqlException>(() => db.Select<Customer>());
				Assert.Equal(new[] { "Select<Syvidex.Core.Tests.Customer>(null,null)" }, trace);
			}
			finally
			{
				db.Close();
			}
		}

		[Fact]
		public void DataModelAndBusinessObjects()
		{
			DataModelEngine engine = new DataModelEngine(new SqlConnection(ConnectionString));
			// The layer connects straight to the Shop catalog, so it is opened only after the
			// model engine has created it.
			DataLayerEngine layer = new DataLayerEngine(ConnectionString + ";Initial Catalog=Shop");
			try
			{
				engine.Open();
				XmlDataModel model = DataModelTests.CreateModel();
				// Analyze compares the model with the server and returns the script still needed.
				// With no Shop database it starts with CREATE DATABASE, and once that script has
				// run, the next Analyze returns an empty string.
				string script = engine.Analyze(model, "Shop");
				Assert.StartsWith("CREATE DATABASE [Shop]", script);
				engine.ExecuteScript(script);
				Assert.Equal("", engine.Analyze(model, "Shop"));

				// The new field shows up as ALTER TABLE ... ADD rather than as a rebuilt table.
				model.Tables[0].Fields.Add(new XmlField { Name = "Phone", Type = XmlFieldDataType.String, Size = 20, Nullable = true });
				script = engine.Analyze(model, "Shop");
				Assert.Contains("ALTER TABLE [dbo].[Customer] ADD [Phone] [nvarchar](20) NULL", script);
				engine.ExecuteScript(script);
				model.Tables[0].Fields[1].Size = 80;
				engine.ExecuteScript(engine.Analyze(model, "Shop"));

				// A view is added so Extract can be seen listing only the two tables.
				engine.Execute("CREATE VIEW [Names] AS SELECT [Name] FROM [Customer]");
				XmlDataModel extracted = engine.Extract("Shop");
				Assert.Equal(new[] { "Customer", "Invoice" }, extracted.Tables.ConvertAll(t => t.Name));
				Assert.Equal("dbo", extracted.Tables[0].Schema);
				XmlTable customer = extracted.Tables[0];
				Assert.Equal(new[] { "ID", "Name", "Active", "Phone" }, customer.Fields.ConvertAll(f => f.Name));
				Assert.True(customer.Fields[0].IsIdentity);
				Assert.Equal(XmlFieldDataType.String, customer.Fields[1].Type);
				Assert.Equal(50, customer.Fields[1].Size);
				// The default value is read back with its quotes, as it was written in
				// CreateModel.
				Assert.Equal("'none'", customer.Fields[1].DefaultValue);
				Assert.True(customer.Fields[2].Nullable);
				Assert.Equal(new[] { "ID" }, customer.PrimaryKey.Fields);
				XmlForeignKey key = extracted.Tables[1].ForeignKeys[0];
				Assert.Equal("Customer", key.PrimaryTable);
				Assert.Equal(new[] { "CustomerID" }, key.Fields);
				Assert.Equal(new[] { "ID" }, key.PrimaryFields);

				layer.Open();
				Customer ann = new Customer { Name = "Ann", Active = true };
				// The first save inserts the row and fills the auto-increment ID with 1. Saving
				// again with that ID updates the row, so Select later finds one customer.
				layer.Save(ann);
				Assert.Equal(1, ann.ID);
				ann.Name = "Ann B";
				layer.Save(ann);
				layer.Save(new Invoice { Customer = ann, Amount = 12.5 });
				layer.Save(new Invoice { Customer = ann, Amount = 0 });
				layer.Save(new Invoice { Customer = ann, Amount = 99 });
				Assert.Single(layer.Select<Customer>());
				// The invoices get IDs 1, 2 and 3 with amounts 12.5, 0 and 99. The default filter
				// Amount>0 drops 2, and ordering by amount descending gives 3 then 1. An explicit
				// Amount=0 filter returns only 2, so it replaces the default filter instead of
				// being added to it.
				Assert.Equal(new[] { 3, 1 }, Array.ConvertAll(layer.Select<Invoice>(null, "[Invoice].[Amount] desc"), i => i.ID));
				Assert.Equal(new[] { 2 }, Array.ConvertAll(layer.Select<Invoice>("[Invoice].[Amount]=0"), i => i.ID));
				// SelectOne by key also loads the joined customer's columns, so the invoice's
				// Customer is complete.
				Invoice invoice = layer.SelectOne<Invoice>(3);
				Assert.Equal(99, invoice.Amount);
				Assert.Equal(1, invoice.Customer.ID);
				Assert.Equal("Ann B", invoice.Customer.Name);
				Assert.True(invoice.Customer.Active);
				Assert.False(invoice.IsIncomplete);
				// A key with no matching row gives null.
				Assert.Null(layer.SelectOne<Invoice>(9));

				// Kind is stored as nvarchar here, while the class holds it as a DayOfWeek.
				layer.Execute("CREATE TABLE [Visit] ([Day] [datetime] NOT NULL, [CustomerID] [int] NULL, [Note] [nvarchar](20) NULL, [Kind] [nvarchar](10) NULL)");
				Visit visit = new Visit { Day = new DateTime(2024, 5, 6, 7, 8, 9), Note = "a" };
				// With no auto-increment key, the second save of the same Day updates the row
				// instead of adding one.
				layer.Save(visit);
				visit.Note = "b";
				layer.Save(visit);
				Assert.Single(layer.Select<Visit>());
				Assert.Equal("b", layer.SelectOne<Visit>(visit.Day).Note);
				// Clearing Kind to NULL still leaves the loaded Visit marked complete.
				layer.Execute("update [Visit] set [Kind]=NULL");
				Assert.False(layer.SelectOne<Visit>(visit.Day).IsIncomplete);
			}
			finally
			{
				engine.Close();
				layer.Close();
			}
		}
	}
}
