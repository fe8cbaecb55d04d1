// Stand-in for SQL Server: a small TDS listener on 127.0.0.1 that runs each statement on SQLite (Mono.Data.Sqlite).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace Syvidex.Stubs
{
	public class SqlServerStandIn : IDisposable
	{
		private const string VERSION = "10.0.0.0";

		private class Database
		{
			public string Name;
			public string Path;
			public List<CatalogObject> Objects = new List<CatalogObject>();
		}

		private class CatalogObject
		{
			public string Name;
			public string Type;
			public string Table;
			public string[] Columns;
			public string RefTable;
			public string[] RefColumns;
		}

		private class Result
		{
			public List<string> Names = new List<string>();
			public List<Type> Types = new List<Type>();
			public List<object[]> Rows = new List<object[]>();
		}

		private class Session
		{
			public Database Database;
			public SqliteConnection Connection;
			public SqliteTransaction Transaction;
			public object Identity;
		}

		private TcpListener listener;
		private string folder;
		private Dictionary<string, Database> databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
		private List<TcpClient> clients = new List<TcpClient>();

		public SqlServerStandIn(int port)
		{
			// The databases are SQLite files in a new temporary folder that Dispose deletes, so
			// nothing outlives the instance, unlike SQL Server, which keeps its databases.
			folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			CreateDatabase("master");
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		public static void Main(string[] args)
		{
			SqlServerStandIn server = new SqlServerStandIn(args.Length > 0 ? int.Parse(args[0]) : 1433);
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Dispose()
		{
			listener.Stop();
			lock (clients)
				foreach (TcpClient client in clients)
					client.Close();
			try { Directory.Delete(folder, true); } catch (IOException) { }
		}

		private void Listen()
		{
			try
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					lock (clients)
						clients.Add(client);
					new Thread(() => Serve(client)) { IsBackground = true }.Start();
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		#region Protocol

		private void Serve(TcpClient client)
		{
			Session session = new Session();
			try
			{
				NetworkStream stream = client.GetStream();
				byte type;
				byte[] body;
				while ((body = ReadMessage(stream, out type)) != null)
				{
					MemoryStream reply = new MemoryStream();
					BinaryWriter w = new BinaryWriter(reply);
					// Only prelogin, login, SQL batch and transaction-manager packets are handled.
					// Any other type, such as an RPC call, gets only a done token instead of being
					// run as SQL Server would.
					if (type == 0x12)
						WritePrelogin(w);
					else if (type == 0x10)
					{
						// Only the database name is read from the login packet. User name and
						// password are never checked, so any login succeeds, unlike SQL Server,
						// which authenticates it.
						string database = Encoding.Unicode.GetString(body, BitConverter.ToUInt16(body, 68), 2 * BitConverter.ToUInt16(body, 70));
						Use(session, database.Length > 0 ? database : "master");
						WriteEnvChange(w, 1, session.Database.Name, "master");
						WriteEnvChange(w, 4, "4096", "4096");
						w.Write((byte)0xAD);
						w.Write((ushort)(1 + 4 + 1 + 2 * "SQL Server".Length + 4));
						w.Write(new byte[] { 1, 0x74, 0, 0, 0x04 });
						WriteBVarchar(w, "SQL Server");
						w.Write(new byte[] { 10, 0, 0, 0 });
						WriteDone(w, 0, 0);
					}
					else if (type == 0x01)
						Batch(session, Encoding.Unicode.GetString(body, BitConverter.ToInt32(body, 0), body.Length - BitConverter.ToInt32(body, 0)), w);
					else if (type == 0x0E)
						Transaction(session, BitConverter.ToUInt16(body, BitConverter.ToInt32(body, 0)), w);
					else
						WriteDone(w, 0x20, 0);
					Send(stream, reply.ToArray());
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			finally
			{
				if (session.Connection != null)
					session.Connection.Close();
				client.Close();
			}
		}

		private static bool ReadFully(Stream stream, byte[] buffer)
		{
			int offset = 0, count;
			while (offset < buffer.Length)
			{
				if ((count = stream.Read(buffer, offset, buffer.Length - offset)) == 0)
					return false;
				offset += count;
			}
			return true;
		}

		private static byte[] ReadMessage(Stream stream, out byte type)
		{
			MemoryStream body = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			do
			{
				if (!ReadFully(stream, header))
					return null;
				type = header[0];
				byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadFully(stream, data))
					return null;
				body.Write(data, 0, data.Length);
			} while ((header[1] & 0x01) == 0);
			return body.ToArray();
		}

		private static void Send(Stream stream, byte[] body)
		{
			int offset = 0;
			byte id = 1;
			do
			{
				int count = Math.Min(4096 - 8, body.Length - offset);
				bool last = offset + count >= body.Length;
				stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((count + 8) >> 8), (byte)(count + 8), 0, 0, id++, 0 }, 0, 8);
				stream.Write(body, offset, count);
				offset += count;
			} while (offset < body.Length);
		}

		private static void WritePrelogin(BinaryWriter w)
		{
			byte[] lengths = { 6, 1, 1, 0, 1 };
			int offset = lengths.Length * 5 + 1;
			for (int i = 0; i < lengths.Length; i++)
			{
				w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, lengths[i] });
				offset += lengths[i];
			}
			w.Write((byte)0xFF);
			w.Write(new byte[] { 10, 0, 0, 0, 0, 0, 0x02, 0, 0 });
		}

		private static void WriteBVarchar(BinaryWriter w, string value)
		{
			w.Write((byte)value.Length);
			w.Write(Encoding.Unicode.GetBytes(value));
		}

		private static void WriteEnvChange(BinaryWriter w, byte type, string newvalue, string oldvalue)
		{
			w.Write((byte)0xE3);
			w.Write((ushort)(3 + 2 * (newvalue.Length + oldvalue.Length)));
			w.Write(type);
			WriteBVarchar(w, newvalue);
			WriteBVarchar(w, oldvalue);
		}

		private static void WriteDone(BinaryWriter w, ushort status, long count)
		{
			w.Write((byte)0xFD);
			w.Write(status);
			w.Write((ushort)0);
			w.Write(count);
		}

		private static void WriteError(BinaryWriter w, string message)
		{
			w.Write((byte)0xAA);
			w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * "standin".Length + 1 + 4));
			w.Write(50000);
			w.Write(new byte[] { 1, 16 });
			w.Write((ushort)message.Length);
			w.Write(Encoding.Unicode.GetBytes(message));
			WriteBVarchar(w, "standin");
			w.Write((byte)0);
			w.Write(0);
		}

		private static void WriteResult(BinaryWriter w, Result result)
		{
			w.Write((byte)0x81);
			w.Write((ushort)result.Names.Count);
			for (int i = 0; i < result.Names.Count; i++)
			{
				Type type = result.Types[i];
				w.Write(0);
				w.Write((ushort)0x0001);
				if (type == typeof(bool))
					w.Write(new byte[] { 0x68, 1 });
				else if (type == typeof(double))
					w.Write(new byte[] { 0x6D, 8 });
				else if (type == typeof(decimal))
					w.Write(new byte[] { 0x6C, 17, 38, 0 });
				else if (type == typeof(DateTime))
					w.Write(new byte[] { 0x6F, 8 });
				else if (type == typeof(string))
					w.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
				else
					w.Write(new byte[] { 0x26, (byte)Marshal.SizeOf(type) });
				WriteBVarchar(w, result.Names[i]);
			}
			foreach (object[] row in result.Rows)
			{
				w.Write((byte)0xD1);
				for (int i = 0; i < row.Length; i++)
					WriteValue(w, result.Types[i], row[i]);
			}
		}

		private static void WriteValue(BinaryWriter w, Type type, object value)
		{
			if (value == null)
				w.Write(type == typeof(string) ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
			else if (type == typeof(bool))
				w.Write(new byte[] { 1, (byte)((bool)value ? 1 : 0) });
			else if (type == typeof(double))
			{
				w.Write((byte)8);
				w.Write((double)value);
			}
			else if (type == typeof(decimal))
			{
				// Decimals are rounded to whole numbers and sent with scale 0, so values lose
				// their fraction, unlike SQL Server, which keeps the declared scale.
				int[] bits = decimal.GetBits(decimal.Round((decimal)value));
				w.Write(new byte[] { 17, (byte)(bits[3] < 0 ? 0 : 1) });
				w.Write(bits[0]);
				w.Write(bits[1]);
				w.Write(bits[2]);
				w.Write(0);
			}
			else if (type == typeof(DateTime))
			{
				DateTime date = (DateTime)value;
				w.Write((byte)8);
				w.Write((date.Date - new DateTime(1900, 1, 1)).Days);
				w.Write((int)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
			}
			else if (type == typeof(string))
			{
				byte[] text = Encoding.Unicode.GetBytes((string)value);
				int count = Math.Min(text.Length, 8000);
				w.Write((ushort)count);
				w.Write(text, 0, count);
			}
			else
			{
				int size = Marshal.SizeOf(type);
				w.Write((byte)size);
				w.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, size);
			}
		}

		private void Transaction(Session session, ushort request, BinaryWriter w)
		{
			byte[] descriptor = BitConverter.GetBytes((long)session.GetHashCode());
			if (request == 5)
			{
				session.Transaction = session.Connection.BeginTransaction();
				w.Write(new byte[] { 0xE3, 11, 0, 8, 8 });
				w.Write(descriptor);
				w.Write((byte)0);
			}
			else
			{
				if (request == 7)
					session.Transaction.Commit();
				else
					session.Transaction.Rollback();
				session.Transaction = null;
				w.Write(new byte[] { 0xE3, 11, 0, (byte)(request == 7 ? 9 : 10), 0, 8 });
				w.Write(descriptor);
			}
			WriteDone(w, 0, 0);
		}

		private void Batch(Session session, string sql, BinaryWriter w)
		{
			try
			{
				MemoryStream tokens = new MemoryStream();
				int count;
				Result result = Execute(session, sql.Trim().TrimEnd(';').Trim(), new BinaryWriter(tokens), out count);
				w.Write(tokens.ToArray());
				if (result != null)
				{
					WriteResult(w, result);
					count = result.Rows.Count;
				}
				WriteDone(w, 0x10, count);
			}
			catch (Exception e)
			{
				WriteError(w, e.Message);
				WriteDone(w, 0x02, 0);
			}
		}

		#endregion
		#region Statements

		private static Match Match(string sql, string pattern)
		{
			return Regex.Match(sql, "^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		private static string Unquote(string name)
		{
			return Regex.Replace(name.Trim().Replace("[", "").Replace("]", ""), @"^dbo\.", "", RegexOptions.IgnoreCase);
		}

		private static string[] Names(string list)
		{
			return Array.ConvertAll(list.Split(','), Unquote);
		}

		private Database CreateDatabase(string name)
		{
			lock (databases)
			{
				if (databases.ContainsKey(name))
					throw new Exception("Database '" + name + "' already exists.");
				Database database = new Database { Name = name, Path = System.IO.Path.Combine(folder, databases.Count + ".db") };
				SqliteConnection.CreateFile(database.Path);
				return databases[name] = database;
			}
		}

		private void Use(Session session, string name)
		{
			Database database;
			lock (databases)
				if (!databases.TryGetValue(name, out database))
					throw new Exception("Database '" + name + "' does not exist.");
			if (session.Connection != null)
				session.Connection.Close();
			session.Connection = new SqliteConnection("Data Source=" + database.Path + ";Version=3");
			session.Connection.Open();
			session.Database = database;
		}

		private static Result Table(string[] names, Type[] types, List<object[]> rows)
		{
			Result result = new Result();
			result.Names.AddRange(names);
			result.Types.AddRange(types);
			result.Rows.AddRange(rows);
			return result;
		}

		private CatalogObject Find(Session session, string name)
		{
			lock (databases)
				return session.Database.Objects.Find(o => o.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
		}

		private void Record(Session session, CatalogObject item)
		{
			lock (databases)
			{
				session.Database.Objects.RemoveAll(o => o.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase));
				session.Database.Objects.Add(item);
			}
		}

		private List<object[]> Objects(Session session, string type, string table, Converter<CatalogObject, IEnumerable<object[]>> rows)
		{
			List<object[]> result = new List<object[]>();
			lock (databases)
				foreach (CatalogObject o in session.Database.Objects)
					if (o.Type == type && o.Table.Equals(table, StringComparison.OrdinalIgnoreCase))
						result.AddRange(rows(o));
			return result;
		}

		private static IEnumerable<object[]> Columns(CatalogObject o, bool reference)
		{
			for (int i = 0; i < o.Columns.Length; i++)
				yield return reference ? new object[] { o.Name, o.RefTable, o.RefColumns[i], o.Columns[i] } : new object[] { o.Columns[i], o.Name };
		}

		private Result Execute(Session session, string sql, BinaryWriter w, out int count)
		{
			Match m;
			count = 0;
			// The version reported is the fixed VERSION constant, not a real server build.
			if (Match(sql, @"select\s+SERVERPROPERTY\('ProductVersion'\)").Success)
				return Table(new[] { "" }, new[] { typeof(string) }, new List<object[]> { new object[] { VERSION } });
			if (Match(sql, @"select\s+name\s+from\s+(sys\.databases|sysdatabases)").Success)
			{
				List<object[]> rows = new List<object[]>();
				lock (databases)
					foreach (string name in databases.Keys)
						rows.Add(new object[] { name });
				return Table(new[] { "name" }, new[] { typeof(string) }, rows);
			}
			if ((m = Match(sql, @"create\s+database\s+(.+)")).Success)
			{
				CreateDatabase(Unquote(m.Groups[1].Value));
				return null;
			}
			if ((m = Match(sql, @"use\s+(.+)")).Success)
			{
				string old = session.Database.Name;
				Use(session, Unquote(m.Groups[1].Value));
				WriteEnvChange(w, 1, session.Database.Name, old);
				return null;
			}
			if (Match(sql, @"select\s+@@identity").Success)
				return Table(new[] { "" }, new[] { typeof(decimal) }, new List<object[]> { new object[] { session.Identity } });
			if ((m = Match(sql, @"select\s+\*\s+from\s+information_schema\.tables(.*)")).Success)
				return Query(session, "select * from (select 'dbo' as TABLE_SCHEMA, name as TABLE_NAME, case type when 'view' then 'VIEW' else 'BASE TABLE' end as TABLE_TYPE from sqlite_master where type in ('table', 'view') and name not like 'sqlite%')" + m.Groups[1].Value);
			if ((m = Match(sql, @"sp_columns\s+@table_name\s*=\s*'(.*)'")).Success)
			{
				Result result = Query(session, "select name as COLUMN_NAME, lower(trim(substr(type, 1, instr(type || '(', '(') - 1))) as TYPE_NAME, cast(substr(type, instr(type, '(') + 1) as int) * (instr(type, '(') > 0) as PRECISION, 1 - [notnull] as NULLABLE, dflt_value as COLUMN_DEF from pragma_table_info('" + m.Groups[1].Value + "')");
				result.Types[3] = typeof(short);
				result.Types[4] = typeof(string);
				return result;
			}
			// sp_pkeys and sp_fkeys return only the columns named here, taken from constraints
			// recorded from ALTER TABLE, while SQL Server's procedures return more columns read
			// from its real catalog.
			if ((m = Match(sql, @"sp_pkeys\s+@table_name\s*=\s*'(.*)'")).Success)
				return Table(new[] { "COLUMN_NAME", "PK_NAME" }, new[] { typeof(string), typeof(string) }, Objects(session, "PK", m.Groups[1].Value, o => Columns(o, false)));
			if ((m = Match(sql, @"sp_fkeys\s+@fktable_name\s*=\s*'(.*)'")).Success)
				return Table(new[] { "FK_NAME", "PKTABLE_NAME", "PKCOLUMN_NAME", "FKCOLUMN_NAME" }, new[] { typeof(string), typeof(string), typeof(string), typeof(string) }, Objects(session, "FK", m.Groups[1].Value, o => Columns(o, true)));
			if ((m = Match(sql, @"select\s+\[name\]\s+from\s+\[sysobjects\]\s+where\s+\[id\]\s*=\s*object_id\('(.*)'\)")).Success)
			{
				string name = Unquote(m.Groups[1].Value);
				Result result = Query(session, "select name from sqlite_master where type='table' and name=" + Quote(name) + " collate nocase");
				if (result.Rows.Count == 0 && Find(session, name) != null)
					result.Rows.Add(new object[] { Find(session, name).Name });
				return result;
			}
			// Primary and foreign keys are only recorded for the catalog queries and are never
			// enforced, unlike SQL Server.
			if ((m = Match(sql, @"alter\s+table\s+(\S+)\s+add\s+constraint\s+(\S+)\s+primary\s+key\s*\((.*)\)")).Success)
			{
				Record(session, new CatalogObject { Type = "PK", Table = Unquote(m.Groups[1].Value), Name = Unquote(m.Groups[2].Value), Columns = Names(m.Groups[3].Value) });
				return null;
			}
			if ((m = Match(sql, @"alter\s+table\s+(\S+)\s+add\s+constraint\s+(\S+)\s+foreign\s+key\s*\((.*?)\)\s*references\s+(\S+)\s*\((.*)\)")).Success)
			{
				Record(session, new CatalogObject { Type = "FK", Table = Unquote(m.Groups[1].Value), Name = Unquote(m.Groups[2].Value), Columns = Names(m.Groups[3].Value), RefTable = Unquote(m.Groups[4].Value), RefColumns = Names(m.Groups[5].Value) });
				return null;
			}
			// A trigger or procedure is recorded by name only and its body never runs, unlike SQL
			// Server, which executes both.
			if ((m = Match(sql, @"(create|alter)\s+(trigger|procedure|proc)\s+(\S+).*")).Success)
			{
				Record(session, new CatalogObject { Type = m.Groups[2].Value.ToUpper(), Table = "", Name = Unquote(m.Groups[3].Value) });
				return null;
			}
			// ALTER COLUMN fails here, though SQL Server supports it.
			if (Match(sql, @"alter\s+table\s+.*\s+alter\s+column\s+.*").Success)
				throw new Exception("ALTER COLUMN is not supported by SQLite.");

			sql = Regex.Replace(sql, @"\[dbo\]\.|\bdbo\.", "", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\[(bit|tinyint|smallint|int|bigint|float|real|ntext|text|nvarchar|varchar|nchar|char|datetime|uniqueidentifier|image|numeric|decimal)\]", "$1", RegexOptions.IgnoreCase);
			// Identity seed and increment are dropped. The insert handling below fills a missing
			// identity column with the current maximum plus one, which can reuse values freed by
			// deletes, unlike SQL Server, which follows the declared seed and increment.
			sql = Regex.Replace(sql, @"\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)", " identity", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\b(Expr\d+)=(\[[^\]]*\]\.\[[^\]]*\])", "$2 as $1");

			object identity = null;
			if ((m = Match(sql, @"insert\s+(?:into\s+)?(\S+?)\s*\((.*?)\)\s*values\s*\((.*)\)")).Success)
			{
				string table = Unquote(m.Groups[1].Value), columns = m.Groups[2].Value, values = m.Groups[3].Value;
				Result column = Query(session, "select name from pragma_table_info(" + Quote(table) + ") where type like '%identity%'");
				if (column.Rows.Count > 0 && Array.IndexOf(Names(columns), column.Rows[0][0]) < 0)
				{
					identity = Query(session, "select ifnull(max([" + column.Rows[0][0] + "]), 0) + 1 from [" + table + "]").Rows[0][0];
					columns += ",[" + column.Rows[0][0] + "]";
					values += "," + identity;
				}
				sql = "insert into [" + table + "] (" + columns + ") values (" + values + ")";
			}

			if (Match(sql, @"(select|with|pragma)\s.*").Success)
				return Query(session, sql);
			using (SqliteCommand command = Command(session, sql))
				count = command.ExecuteNonQuery();
			if (identity != null)
				session.Identity = Convert.ToDecimal(identity);
			return null;
		}

		private static string Quote(string value)
		{
			return "'" + value.Replace("'", "''") + "'";
		}

		private static SqliteCommand Command(Session session, string sql)
		{
			SqliteCommand command = session.Connection.CreateCommand();
			command.CommandText = sql;
			command.Transaction = session.Transaction;
			return command;
		}

		private static Type DeclaredType(string declared)
		{
			string[] prefixes = { "bit", "tinyint", "smallint", "bigint", "int", "float", "real", "datetime", "numeric", "decimal", "nvarchar", "varchar", "nchar", "char", "ntext", "text", "uniqueidentifier" };
			Type[] types = { typeof(bool), typeof(byte), typeof(short), typeof(long), typeof(int), typeof(double), typeof(double), typeof(DateTime), typeof(decimal), typeof(decimal), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) };
			int i = Array.FindIndex(prefixes, p => (declared ?? "").ToLowerInvariant().StartsWith(p));
			return i < 0 ? null : types[i];
		}

		private Result Query(Session session, string sql)
		{
			Result result = new Result();
			using (SqliteCommand command = Command(session, sql))
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				for (int i = 0; i < reader.FieldCount; i++)
				{
					result.Names.Add(reader.GetName(i));
					result.Types.Add(DeclaredType(reader.GetDataTypeName(i)));
				}
				while (reader.Read())
				{
					object[] row = new object[reader.FieldCount];
					reader.GetValues(row);
					result.Rows.Add(row);
				}
			}
			for (int i = 0; i < result.Names.Count; i++)
			{
				if (result.Types[i] == null)
				{
					object sample = result.Rows.ConvertAll(row => row[i]).Find(value => !(value is DBNull));
					result.Types[i] = sample is long || sample is int ? (result.Rows.TrueForAll(row => row[i] is DBNull || Math.Abs(Convert.ToInt64(row[i])) <= int.MaxValue) ? typeof(int) : typeof(long)) : sample is double ? typeof(double) : typeof(string);
				}
				foreach (object[] row in result.Rows)
					row[i] = row[i] is DBNull ? null : Convert.ChangeType(row[i], result.Types[i], CultureInfo.InvariantCulture);
			}
			return result;
		}

		#endregion
	}
}
