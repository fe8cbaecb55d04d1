/*
 * Wraps one key of a DirectoryDatabase by its numeric id and path, sending renames to the database
 * and listing subkey names by decoding the data of that key's key-type items with the database's
 * encoding.
 */
using System.Collections.Generic;

namespace Syvidex.Data.Directory
{
	public class DirectoryKey
	{
		private DirectoryDatabase database;
		private ulong id;
		private string[] path;

		internal DirectoryKey(DirectoryDatabase database, ulong id, string[] path)
		{
			this.database = database;
			this.id = id;
			this.path = path;
		}

		public void Rename(string newname)
		{
			database.InternalRenameItem(id, newname);
			DirectoryDatabase.SetName(path, newname);
		}

		public string[] GetSubKeyNames()
		{
			List<string> names = new List<string>();
			foreach (DirectoryTable.Item item in database.InternalLookupItem(id, DirectoryDatabase.TYPE_KEY))
				names.Add(database.Encoding.GetString(item.Data));
			return names.ToArray();
		}
	}
}
