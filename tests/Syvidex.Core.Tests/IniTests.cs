/*
 * Exercise both INI readers. IniReader parses text held in memory, and IniFile writes keys to a
 * file on disk and reads them back. The second test then opens that same file with IniReader to
 * confirm both agree on the format.
 */
using System.IO;
using Syvidex.IO;
using Xunit;

namespace Syvidex.Core.Tests
{
	public class IniTests
	{
		[Fact]
		public void IniReaderFromString()
		{
			IniReader reader = new IniReader();
			reader.SetData("[Main]\r\nName = Syvidex\r\n\r\nCount=3\r\n[Other]\r\nKey=v\r\n[Mainly]");
			// Section and key lookups ignore case, and everything after the equals sign is kept,
			// so the leading space survives.
			Assert.Equal(" Syvidex", reader.ReadString("main", "NAME"));
			Assert.Equal("3", reader.ReadString("Main", "Count"));
			Assert.Equal("none", reader.ReadString("Main", "Key", "none"));
			Assert.Equal("", reader.ReadString("Missing", "Key"));
			// ReadSection returns raw lines rather than values, and it skips the blank line until
			// IgnoreEmptyLines is turned off.
			Assert.Equal(new[] { "Name = Syvidex", "Count=3" }, reader.ReadSection("Main"));
			reader.IgnoreEmptyLines = false;
			Assert.Equal(new[] { "Name = Syvidex", "", "Count=3" }, reader.ReadSection("Main"));
			// Section patterns take wildcards, and Mainly is listed even though it has no lines.
			Assert.Equal(new[] { "Main", "Mainly" }, reader.ReadSections("Main*"));
			Assert.Equal(new[] { "Main", "Other", "Mainly" }, reader.ReadSections("*"));
		}

		[Fact]
		public void IniFileThroughProfileFunctions()
		{
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
			try
			{
				IniFile ini = new IniFile(path);
				ini.Write("Main", "Name", "Syvidex");
				ini.Write("Main", "Count", "3");
				ini.Write("Other", "Key", "v");
				// Writing to "main" updates the existing Main section in place, so Count becomes 4
				// and no second section appears.
				ini.Write("main", "Count", "4");
				Assert.Equal("Syvidex", ini.ReadString("MAIN", "name"));
				Assert.Equal("none", ini.ReadString("Main", "Missing", "none"));
				Assert.Equal(new[] { "Name=Syvidex", "Count=4" }, ini.ReadSection("Main"));
				Assert.Equal(new[] { "Main", "Other" }, ini.ReadSections("*"));
				Assert.Equal(new[] { "Other" }, ini.ReadSections("O*"));

				IniReader reader = new IniReader(path);
				Assert.Equal("Syvidex", reader.ReadString("Main", "Name"));
				Assert.Equal("v", reader.ReadString("Other", "Key"));

				// A null value deletes the key.
				ini.Write("Main", "Name", null);
				ini.RemoveSection("Other");
				Assert.Equal(new[] { "Count=4" }, ini.ReadSection("Main"));
				Assert.Equal(new[] { "Main" }, ini.ReadSections(null));
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
