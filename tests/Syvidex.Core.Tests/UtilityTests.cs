/*
 * Exercise assorted utilities: the file-backed DirectoryDatabase key tree, ParamList and Field
 * conversions, command-line and string tokenizing, the static Function helpers, license key
 * encoding, SQL connection strings, DataRowReader over a DataTable row, and RegistryReader. The
 * tests that touch disk or the registry remove what they create in a finally block, even when an
 * assertion fails.
 */
using System;
using System.Data;
using System.IO;
using Microsoft.Win32;
using Syvidex.Data;
using Syvidex.Data.Directory;
using Syvidex.IO;
using Syvidex.Licensing;
using Xunit;

namespace Syvidex.Core.Tests
{
	public class UtilityTests
	{
		[Fact]
		public void DirectoryDatabaseKeys()
		{
			string path = Path.GetTempFileName();
			try
			{
				using (DirectoryDatabase db = new DirectoryDatabase(path))
				{
					// CreateKey makes any missing parent keys, and paths ignore case, so a\D lands
					// under A.
					db.CreateKey(@"A\B\C");
					db.CreateKey(@"a\D");
					// Names come back in the case they were created with.
					Assert.Equal(new[] { "B", "D" }, db.GetSubKeyNames("A"));
					// RenameKey keeps the key under its parent and changes only the last path
					// part.
					db.RenameKey(@"A\d", "E");
					Assert.False(db.KeyExists(@"A\D"));
					Assert.True(db.KeyExists(@"a\e"));
					// Deleting a key removes its whole subtree, so C can no longer be opened.
					db.DeleteKey(@"A\B");
					Assert.Null(db.OpenKey(@"A\B\C"));
					Assert.Equal(new[] { "E" }, db.GetSubKeyNames("A"));
					Assert.Equal(new[] { "A" }, db.RootKey.GetSubKeyNames());
				}
				// Reopening the file shows the changes were saved.
				using (DirectoryDatabase db = new DirectoryDatabase(path))
				{
					Assert.Equal(new[] { "E" }, db.OpenKey("A").GetSubKeyNames());
					Assert.Equal("The key \"X\" does not exist.", Assert.Throws<Exception>(() => db.RenameKey("X", "Y")).Message);
					Assert.Throws<Exception>(() => db.GetSubKeyNames(@"A\B"));
				}
				// The constructor must reject a file of arbitrary content.
				File.WriteAllText(path, new string('x', 2048));
				Assert.StartsWith("Invalid directory database", Assert.Throws<Exception>(() => new DirectoryDatabase(path)).Message);
				// Opening the file for read and write checks that the failed constructor left no
				// handle open.
				File.Open(path, FileMode.Open, FileAccess.ReadWrite).Dispose();
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void ParamListAndFields()
		{
			// Entries are parsed from CRLF-separated name=value text. While Unique is on, adding a
			// name already present in any case replaces its value, so A becomes 5.
			ParamList list = new ParamList("A=1\r\nB=x\r\n");
			list.Add("C", 2.5);
			list.Add("D", true);
			list.Add("E", new DateTime(2024, 5, 6, 7, 8, 9));
			list.Add("a", 5);
			Assert.Equal(5, list.GetInteger("A"));
			Assert.Equal("x", list["b"]);
			Assert.Equal(2.5, list.GetDouble("C"));
			Assert.True(list.GetBoolean("D"));
			Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), list.GetDateTime("E"));
			// A value that is not a date reads as a DateTime of zero ticks.
			Assert.Equal(new DateTime(0), list.GetDateTime("B"));
			list.LineSeparator = ";";
			// The separator follows every entry, including the last. True is written as 1 and a
			// DateTime as fourteen digits.
			Assert.Equal("A=5;B=x;C=2.5;D=1;E=20240506070809;", list.ToString());
			// With Unique off, a repeated name is appended: five entries plus a second A make six.
			list.Unique = false;
			list.Add("A", 6);
			Assert.Equal(6, list.Count);
			list.Remove("b");
			Assert.Equal(new[] { "A", "C", "D", "E", "A" }, list.GetNames());
			// Parse replaces the earlier contents, trims around the equals sign, and gives a line
			// without one an empty value.
			list.Parse(new[] { "K = v", "Flag" });
			Assert.Equal(new[] { "K=v", "Flag=" }, list.ToStringArray());
			list.Add("Day", "20241306");
			// Month 13 is not a valid date, so the result falls back to zero ticks.
			Assert.Equal(new DateTime(0), list.GetDateTime("Day"));

			// A field created with only a type starts null, and setting any typed value clears
			// that.
			Field field = new Field("Price", DataType.Double);
			Assert.True(field.IsNull);
			Assert.False(new Field("Name", "Ann").IsNull);
			field.DoubleValue = 2.5;
			Assert.False(field.IsNull);
			// Values are held as text. The double shows as 2.5, and Int32Value gives 0 because 2.5
			// is not an integer.
			Assert.Equal("2.5", field.Value);
			Assert.Equal(0, field.Int32Value);
			field.DateTimeValue = new DateTime(2024, 5, 6);
			// Dates are stored in the fourteen-digit compressed form, but an eight-digit date-only
			// string is also accepted when read back.
			Assert.Equal("20240506000000", field.StringValue);
			Assert.Equal(new DateTime(2024, 5, 6), field.DateTimeValue);
			field.Value = "20240506";
			Assert.Equal(new DateTime(2024, 5, 6), field.DateTimeValue);
			field.BooleanValue = true;
			// True is stored so that it reads back as 1.
			Assert.Equal(1, field.Int32Value);
			Assert.Equal("Name=Ann", new Param("Name", "Ann").ToString());
			FieldDefinitionCollection definitions = new FieldDefinitionCollection();
			definitions.Add("Name", DataType.String);
			Assert.Equal(DataType.String, new Field(definitions[0]).DataType);
		}

		[Fact]
		public void CommandLineTokensAndFunctions()
		{
			// A switch starts with - or /, and a following token that is not a switch becomes its
			// data. So file.txt and y are consumed, while data1 and data2 stay free. Count is 5:
			// three switches plus two free data items.
			CommandLineParser parser = new CommandLineParser(new[] { "-new", "file.txt", "data1", "/x", "y", "data2", "-last" });
			Assert.Equal("file.txt", parser.GetSwitchData("new"));
			Assert.True(parser.SwitchExists("last"));
			Assert.True(new CommandLineParser(new[] { "-a", "-b" }).SwitchExists("b"));
			Assert.Equal("", parser.GetSwitchData("missing"));
			Assert.Equal(new[] { "data1", "data2" }, parser.GetData());
			Assert.Equal(5, parser.Count);
			// A lone dash is not a switch.
			Assert.False(CommandLineParser.IsSwitch("-"));

			// Separators inside the quote character do not split. Once the end is reached, GetNext
			// returns empty.
			StringTokenizer tokens = new StringTokenizer("a,\"b,c\",d", ",", '"');
			Assert.Equal("a", tokens.GetNext());
			Assert.Equal("b,c", tokens.GetNext());
			Assert.Equal("d", tokens.GetNext());
			Assert.True(tokens.EndReached);
			Assert.Equal("", tokens.GetNext());
			// Inside quotes, a doubled quote yields one literal quote.
			tokens = new StringTokenizer("\"say \"\"hi\"\",\",next", ",", '"');
			Assert.Equal("say \"hi\",", tokens.GetNext());
			Assert.Equal("next", tokens.GetNext());

			Assert.Equal("'it''s'", Function.SingleQuote("it's"));
			string quoted = "\"say \"\"hi\"\"\" rest";
			// UnQuote returns the leading quoted part with doubled quotes collapsed, and shortens
			// the ref string to what follows.
			Assert.Equal("say \"hi\"", Function.UnQuote(ref quoted, '"'));
			Assert.Equal(" rest", quoted);
			Assert.Equal(5, Function.ParseInteger("x", 5));
			// ParseDouble accepts a comma as decimal separator. ParseBoolean takes yes or no in
			// any case and treats a nonzero number as true.
			Assert.Equal(2.5, Function.ParseDouble("2,5"));
			Assert.True(Function.ParseBoolean("yes"));
			Assert.False(Function.ParseBoolean("No"));
			Assert.True(Function.ParseBoolean("3"));
			// Day/month/two-digit-year input is accepted, and unparsable input gives
			// DateTime.MinValue.
			Assert.Equal(new DateTime(2024, 12, 31), Function.ParseDateTime("31/12/24"));
			Assert.Equal(DateTime.MinValue, Function.ParseDateTime("x"));
			DateTime time = new DateTime(2024, 5, 6, 7, 8, 9, 10);
			// The default format writes year through second as fourteen digits. Full adds three
			// millisecond digits, and TimePart keeps only the six time digits.
			Assert.Equal("20240506070809", Function.EncodeCompressedDateTimeString(time));
			Assert.Equal("20240506070809010", Function.EncodeCompressedDateTimeString(time, CompressedDateTimeStringFormat.Full));
			Assert.Equal("070809", Function.EncodeCompressedDateTimeString(time, CompressedDateTimeStringFormat.TimePart));
			Assert.Equal(time, Function.DecodeCompressedDateTimeString("20240506070809010"));
			// Decoding a string too short for any format throws.
			Assert.Throws<ArgumentException>(() => Function.DecodeCompressedDateTimeString("2024"));
			// Wildcard matching ignores case: * spans any run of characters and ? matches exactly
			// one.
			Assert.True(Function.StringMatch("Hello", "h*O"));
			Assert.True(Function.StringMatch("Hello", "H?llo"));
			Assert.False(Function.StringMatch("Hello", "H*x"));
			// Early January days can belong to week 53 of the previous year, and late December
			// days to week 1 of the next.
			Assert.Equal(1, Function.GetNorwegianWeekNumber(new DateTime(2024, 1, 1)));
			Assert.Equal(53, Function.GetNorwegianWeekNumber(new DateTime(2021, 1, 3)));
			Assert.Equal(1, Function.GetNorwegianWeekNumber(new DateTime(2024, 12, 30)));
		}

		[Fact]
		public void LicenseKeys()
		{
			LicenseKey key = new LicenseKey("SYVX", 42, "Acme Corp") { LicenseDate = new DateTime(2024, 5, 6) };
			string text = key.ToString();
			// A key is the four-character application code followed by four groups of four hex
			// digits.
			Assert.Matches("^SYVX-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}$", text);
			LicenseKey parsed = LicenseKey.Parse(text);
			Assert.Equal("SYVX", parsed.ApplicationCode);
			Assert.Equal(42, parsed.LicenseNo);
			Assert.Equal(new DateTime(2024, 5, 6), parsed.LicenseDate);
			// Company names match ignoring case and surrounding spaces.
			Assert.True(parsed.CompanyNameMatch(" ACME corp"));
			Assert.False(parsed.CompanyNameMatch("Other"));
			// Index 23 is the last character. Swapping it between 0 and another hex digit keeps
			// the format valid but breaks the check sum.
			string bad = text.Substring(0, 23) + (text[23] == '0' ? '1' : '0');
			Assert.Equal("Invalid licence key check sum.", Assert.Throws<Exception>(() => LicenseKey.Parse(bad)).Message);
			Assert.Equal("Invalid licence key format.", Assert.Throws<Exception>(() => LicenseKey.Parse("SYVX")).Message);
			// The setters validate their input: a three-character code, a number of 70000 and too
			// early a date are each rejected.
			Assert.Throws<Exception>(() => key.ApplicationCode = "ABC");
			Assert.Throws<Exception>(() => key.LicenseNo = 70000);
			Assert.Throws<Exception>(() => key.LicenseDate = new DateTime(1999, 1, 1));
		}

		[Fact]
		public void SqlConnectionParametersStrings()
		{
			SqlConnectionParameters integrated = new SqlConnectionParameters("srv", "db");
			// Without a user and password, integrated security is used, and ToString gives
			// server\database.
			Assert.Equal("Server=srv;Database=db;Integrated Security=SSPI;", integrated.GetConnectionString());
			Assert.Equal(@"srv\db", integrated.ToString());
			SqlConnectionParameters user = new SqlConnectionParameters("srv", "db", "sa", "pw");
			Assert.False(user.IntegratedSecurity);
			// Supplying credentials turns integrated security off and writes User and Password
			// instead.
			Assert.Equal("Server=srv;Database=db;User=sa;Password=pw;", user.GetConnectionString());
		}

		[Fact]
		public void DataRowReaderConversions()
		{
			DataTable table = new DataTable();
			// Eight columns, c0 to c7, one for each listed type.
			foreach (Type type in new[] { typeof(string), typeof(int), typeof(byte), typeof(double), typeof(bool), typeof(DateTime), typeof(string), typeof(long) })
				table.Columns.Add("c" + table.Columns.Count, type);
			DataRowReader reader = new DataRowReader(table.Rows.Add("2.5", 7, (byte)8, 1.5, true, new DateTime(2024, 5, 6), null, 9L));
			Assert.Equal("2.5", reader.GetString("c0"));
			Assert.Equal(2.5, reader.GetDouble("c0"));
			// A string column converts to double by parsing, but "2.5" is not an integer, so
			// GetInteger gives 0.
			Assert.Equal(0, reader.GetInteger("c0"));
			Assert.Equal(7, reader.GetInteger("c1"));
			// A byte column widens to integer, while the long column in c7 throws rather than
			// narrowing.
			Assert.Equal(8, reader.GetInteger("c2"));
			Assert.Equal(1.5, reader.GetDouble("c3"));
			Assert.True(reader.GetBoolean("c4"));
			Assert.Equal(new DateTime(2024, 5, 6), reader.GetDateTime("c5"));
			// A null cell reads as empty, zero, false or zero ticks.
			Assert.True(reader.IsNull("c6"));
			Assert.Equal("", reader.GetString("c6"));
			Assert.Equal(0, reader.GetInteger("c6"));
			Assert.False(reader.GetBoolean("c6"));
			Assert.Equal(new DateTime(0), reader.GetDateTime("c6"));
			Assert.Throws<InvalidCastException>(() => reader.GetInteger("c7"));
			// Reading an int column as a Boolean is not converted and throws.
			Assert.Throws<InvalidCastException>(() => reader.GetBoolean("c1"));
			Assert.Equal(8, reader.Count);
			// An unknown column name counts as null rather than throwing.
			Assert.True(reader.IsNull("missing"));
		}

		[Fact]
		public void RegistryReaderValues()
		{
			// A unique name under the current user's Software key keeps runs from colliding.
			string name = @"Software\SyvidexTest" + Guid.NewGuid().ToString("N");
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(name))
			{
				key.SetValue("Name", "Ann");
				key.SetValue("Count", 5);
				key.SetValue("On", 1);
				key.SetValue("Bytes", new byte[] { 1 });
			}
			try
			{
				// The path may start with the short hive name, the full name, or no hive at all,
				// which resolves to the current user, as the later lines show.
				RegistryReader reader = new RegistryReader(@"HKCU\" + name);
				Assert.Equal("Ann", reader.ReadString("Name"));
				Assert.Equal(5, reader.ReadInt32("Count"));
				Assert.True(reader.ReadBoolean("On"));
				Assert.Equal("none", reader.ReadString("Missing", "none"));
				// A value of the wrong type, whether a string or binary, yields the default
				// instead of throwing.
				Assert.Equal(7, reader.ReadInt32("Name", 7));
				Assert.Equal(7, reader.ReadInt32("Bytes", 7));
				Assert.True(reader.ReadBoolean("Missing", true));
				Assert.Equal("Ann", new RegistryReader(name).ReadString("Name"));
				// A key that does not exist also yields defaults.
				Assert.Equal("none", new RegistryReader(@"HKEY_CURRENT_USER\Software\NoSuchKey").ReadString("Name", "none"));
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(name);
			}
		}
	}
}
