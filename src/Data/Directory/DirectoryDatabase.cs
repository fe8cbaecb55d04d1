/*
 * Stores a tree of named keys in a DirectoryTable, where each item has a parent ID, a type byte, a
 * data-type byte and at most MAX_ITEMDATA_SIZE bytes of data. Key paths are split on backslashes
 * and resolved one segment at a time from the root parent ID, with names matched
 * case-insensitively. A system item under the root parent holds a signature and a version: the
 * constructor writes it for an empty table and checks it otherwise. Deleting marks items instead
 * of removing them.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Syvidex.Data.Directory
{
	public class DirectoryDatabase : IDisposable
	{
		/// <summary>
		/// Two sentinel IDs at the top of the ulong range: one is returned when a lookup fails, and
		/// the other is the parent of top-level items.
		/// </summary>
		internal const ulong ID_INVALID = ulong.MaxValue - 1;
		internal const ulong PID_ROOT = ulong.MaxValue;

		internal const byte TYPE_SYSTEM = 0;
		internal const byte TYPE_KEY = 1;
		internal const byte TYPE_VALUE = 2;
		internal const byte TYPE_DATA = 3;

		/// <summary>
		/// This bit is OR-ed into the type byte on delete, so a deleted item no longer equals
		/// TYPE_KEY or TYPE_VALUE in any type comparison.
		/// </summary>
		internal const byte FLAG_DELETED = 128;

		internal const byte DATA_BINARY = 0;
		internal const byte DATA_STRING = 1;

		/// <summary>
		/// This is the cap on item data in bytes; with the Unicode encoding, a name of 500 UTF-16
		/// code units is the longest that fits.
		/// </summary>
		internal const int MAX_ITEMDATA_SIZE = 1000;

		private static readonly byte DDB_VERSION = 0x00;
		private static readonly byte[] DDB_SIGNATURE = new byte[] { (byte)'D', (byte)'D', (byte)'B' };

		private DirectoryTable table;
		private Encoding encoding = Encoding.Unicode;

		public DirectoryDatabase(string path)
		{
			table = new DirectoryTable(path);
			if (table.Length == 0)
			{
				MemoryStream ms = new MemoryStream();
				ms.Write(DDB_SIGNATURE, 0, DDB_SIGNATURE.Length);
				ms.WriteByte(DDB_VERSION);
				byte[] ticks = BitConverter.GetBytes(DateTime.Now.Ticks);
				ms.Write(ticks, 0, ticks.Length);
				// The system record is padded to the full cap: 3 signature bytes, 1 version byte
				// and 8 tick bytes leave 988 zero bytes.
				byte[] padding = new byte[MAX_ITEMDATA_SIZE - ms.Length];
				ms.Write(padding, 0, padding.Length);
				InternalCreateItem(PID_ROOT, TYPE_SYSTEM, DATA_BINARY, ms.ToArray());
			}
			else
			{
				// An existing table must hold a system item under the root parent whose first four
				// bytes match the signature and the version; the table is disposed before each
				// exception is thrown.
				DirectoryTable.Item[] recs = InternalLookupItem(PID_ROOT, TYPE_SYSTEM);
				if (recs.Length > 0)
				{
					MemoryStream ms = new MemoryStream(recs[0].Data);
					byte[] buf = new byte[DDB_SIGNATURE.Length];
					ms.Read(buf, 0, buf.Length);
					if (buf[0] != DDB_SIGNATURE[0] || buf[1] != DDB_SIGNATURE[1] || buf[2] != DDB_SIGNATURE[2])
					{
						table.Dispose();
						throw new Exception("Invalid directory database. Invalid signature.");
					}
					byte version = (byte)ms.ReadByte();
					if (version != DDB_VERSION)
					{
						table.Dispose();
						throw new Exception("Invalid directory database. Unsupported version.");
					}
				}
				else
				{
					table.Dispose();
					throw new Exception("Invalid directory database. System page not found.");
				}
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			table.Dispose();
		}

		#endregion

		public DirectoryKey CreateKey(string path)
		{
			string[] ps = SplitPath(path);
			ulong key = InternalOpenKey(ps, true);
			if(key != ID_INVALID)
				return new DirectoryKey(this, key, ps);
			return null;
		}
		public DirectoryKey OpenKey(string path)
		{
			string[] ps = SplitPath(path);
			ulong key = InternalOpenKey(ps, false);
			if (key != ID_INVALID)
				return new DirectoryKey(this, key, ps);
			return null;
		}
		public void DeleteKey(string path)
		{
			ulong key = InternalOpenKey(SplitPath(path), false);
			if (key != ID_INVALID)
				InternalDeleteItem(key);
		}
		public void RenameKey(string path, string newname)
		{
			DirectoryKey dk = OpenKey(path);
			if (dk != null)
				dk.Rename(newname);
			else
				throw new Exception(string.Format("The key \"{0}\" does not exist.", path));
		}
		public bool KeyExists(string path)
		{
			return OpenKey(path) != null;
		}
		public string[] GetSubKeyNames(string path)
		{
			DirectoryKey dk = OpenKey(path);
			if (dk != null)
				return dk.GetSubKeyNames();
			else
				throw new Exception(string.Format("The key \"{0}\" does not exist.", path));
		}

		public DirectoryKey RootKey { get { return OpenKey(null); } }
		public Encoding Encoding { get { return encoding; } }

		#region Internal functions
		/// <summary>
		/// Returns the children of pid whose type byte equals type, in the order ReadSubItems gives
		/// them.
		/// </summary>
		internal DirectoryTable.Item[] InternalLookupItem(ulong pid, byte type)
		{
			List<DirectoryTable.Item> recordlist = new List<DirectoryTable.Item>();
			DirectoryTable.Item[] items = table.ReadSubItems(pid);
			for (int i = 0; i < items.Length; i++)
			{
				DirectoryTable.Item item = items[i];
				if (item.Flags[0] == type && item.Flags[1] != FLAG_DELETED)
					recordlist.Add(item);
			}
			return recordlist.ToArray();
		}
		/// <summary>
		/// Scans pid's children in order; on a case-insensitive match, the stored spelling is
		/// written back through name, so callers keep the stored case.
		/// </summary>
		internal ulong InternalLookupNamedItem(ulong pid, byte type, ref string name)
		{
			DirectoryTable.Item[] items = table.ReadSubItems(pid);
			for (int i = 0; i < items.Length; i++)
			{
				DirectoryTable.Item item = items[i];
				if (item.Flags[0] == type)
				{
					string s = Encoding.Unicode.GetString(item.Data);
					if (s.Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						name = s;
						return item.ID;
					}
				}
			}
			return ID_INVALID;
		}
		internal void InternalUpdateItemData(ulong id, byte datatype, byte[] data)
		{
			if (data == null || data.Length > MAX_ITEMDATA_SIZE)
				throw new Exception("Invalid data specified, or data to long.");
			DirectoryTable.Item item = table.Read(id);
			item.Flags[1] = datatype;
			item.Data = data;
			table.Write(item);
		}
		internal ulong InternalCreateItem(ulong pid, byte type, byte datatype, byte[] data)
		{
			if (data == null || data.Length > MAX_ITEMDATA_SIZE)
				throw new Exception("Invalid data specified, or data to long.");
			DirectoryTable.Item item = table.New(pid);
			item.Flags[0] = type;
			item.Flags[1] = datatype;
			item.Data = data;
			table.Write(item);
			return item.ID;
		}
		internal ulong InternalCreateNamedItem(ulong pid, byte type, string name)
		{
			return InternalCreateItem(pid, type, DATA_STRING, encoding.GetBytes(name));
		}
		/// <summary>
		/// Deletion goes depth-first: the children of keys and values are marked first, then the
		/// item itself, while other item types are marked without visiting children.
		/// </summary>
		internal void InternalDeleteItem(ulong id)
		{
			DirectoryTable.Item item = table.Read(id);
			if (item.Flags[0] == TYPE_KEY || item.Flags[0] == TYPE_VALUE)
			{
				DirectoryTable.Item[] items = table.ReadSubItems(id);
				for (int i = 0; i < items.Length; i++)
					InternalDeleteItem(items[i].ID);
			}
			item.Flags[0] |= FLAG_DELETED;
			table.Write(item);
		}
		internal void InternalRenameItem(ulong id, string newname)
		{
			DirectoryTable.Item item = table.Read(id);
			if (item.Flags[0] == TYPE_KEY || item.Flags[0] == TYPE_VALUE)
				item.Data = encoding.GetBytes(newname);
			table.Write(item);
		}
		/// <summary>
		/// Walks the segments from the root parent, and an empty array returns PID_ROOT, which is
		/// how RootKey opens the root. With create set, each missing segment is added under the
		/// last one found, so "A\B" on an empty table creates A and then B under it. Segments that
		/// exist are replaced in path by their stored spelling.
		/// </summary>
		internal ulong InternalOpenKey(string[] path, bool create)
		{
			ulong pid = PID_ROOT;
			for (int i = 0; i < path.Length; i++)
			{
				string s = path[i];
				ulong id = InternalLookupNamedItem(pid, TYPE_KEY, ref s);
				if (id == ID_INVALID)
				{
					if (create)
						pid = InternalCreateNamedItem(pid, TYPE_KEY, s);
					else
						return ID_INVALID;
				}
				else
				{
					pid = id;
					path[i] = s;
				}
			}
			return pid;
		}

		internal static string[] SplitPath(string path)
		{
			if (path == null)
				return new string[0];
			// Empty segments are dropped, so "\A\\B\" and "A\B" both give two segments, and null
			// gives none.
			return path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
		}
		internal static string JoinPath(string[] path)
		{
			if (path == null || path.Length == 0)
				return string.Empty;
			return string.Join("\\", path);
		}
		/// <summary>
		/// Both helpers act on the last segment and throw on an empty path.
		/// </summary>
		internal static string GetName(string[] path)
		{
			if (path.Length > 0)
				return path[path.Length - 1];
			throw new Exception("Cannot rename an empty path.");
		}
		internal static void SetName(string[] path, string newname)
		{
			if (path.Length > 0)
				path[path.Length - 1] = newname;
			else
				throw new Exception("Cannot rename an empty path.");
		}
		#endregion
	}
}
