/*
 * Check that Language loads a translation file, answers text lookups with fallbacks, and relabels
 * a form by walking control names in keys of the form Control.Form.Child. List columns are
 * addressed by index and tool strip items by name.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Syvidex.Core.Tests
{
	public class LanguageTests
	{
		[Fact]
		public void LanguageFileTranslatesTextsAndControls()
		{
			string path = Path.GetTempFileName();
			File.WriteAllLines(path, new[] {
				"@LANGUAGE=Norsk", "# comment", "Hello=Hei", "Control.Main=Hovedvindu", "Control.Main.Title=Tittel",
				"Control.Main.List.Column0=Navn", "Control.Main.Tools.Open=Apne" });
			Language language = new Language(path);
			// The file is deleted right after construction, so Language must have read all of it
			// by then.
			File.Delete(path);
			Assert.Equal("Norsk", language.LanguageName);
			Assert.Equal("Hei", language["Hello"]);
			Assert.Equal("Bye", language.GetText("Bye"));
			language.DisplayWarnings = true;
			// With warnings on, an untranslated text falls back to the given default, prefixed
			// with [!].
			Assert.Equal("[!]Later", language.GetText("Bye", "Later"));
			language.DisplayWarnings = false;

			using (Form form = new Form { Name = "Main", Text = "Main" })
			{
				Label label = new Label { Name = "Title", Text = "Title" };
				ListView list = new ListView { Name = "List" };
				list.Columns.Add("Name");
				list.Columns.Add("Size");
				ToolStrip tools = new ToolStrip { Name = "Tools" };
				tools.Items.Add(new ToolStripButton { Name = "Open", Text = "Open" });
				form.Controls.AddRange(new Control[] { label, list, tools });
				language.AssignTo(form);
				Assert.Equal("Hovedvindu", form.Text);
				Assert.Equal("Tittel", label.Text);
				Assert.Equal("Navn", list.Columns[0].Text);
				// Column 1 has no entry, so it keeps its original text.
				Assert.Equal("Size", list.Columns[1].Text);
				Assert.Equal("Apne", tools.Items[0].Text);
			}
		}
	}
}
