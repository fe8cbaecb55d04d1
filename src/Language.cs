/*
 * Loads a key=value translation file and returns localized strings, falling back to a supplied
 * default when a key has no text. AssignTo walks a Windows Forms control tree and replaces control
 * texts, list view column texts, tool strip item texts and grid column headers. The translations
 * are looked up by dotted keys built from control names. Optional flags prefix missing
 * translations with "[!]" and record every lookup with its returned value in RequestLog.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace Syvidex
{
	public class Language : ILanguage
	{
		private VariableCollection list;
		private VariableCollection requestlog;
		private bool usefullname;
		private string language;
		private string description;
		private bool displaywarnings;
		private bool logrequests;

		#region Constructors

		public Language()
		{
			list = new VariableCollection();
			requestlog = new VariableCollection();
			LanguageName = String.Empty;
			LanguageDescription = String.Empty;
			DisplayWarnings = false;
			LogRequests = false;
		}

		public Language(string path) : this()
		{
			Load(path);
		}

		#endregion
		#region Methods

		private string GetString(string name)
		{
			// Passing an empty array to TrimStart trims leading whitespace. Literal backslash-n
			// sequences from the file become real line breaks.
			return list.GetString(name).TrimStart(new char[0]).Replace(@"\n", "\n");
		}

		private void GetListViewColumnTexts(ListView listview)
		{
			string controlname = GetControlFullName(listview);
			for (int i = 0; i < listview.Columns.Count; i++)
			{
				// Column keys are the list view's full name plus ".Column" and the zero-based
				// index, for example "Control.Main.list.Column0".
				listview.Columns[i].Text = GetText(controlname + ".Column" + i, listview.Columns[i].Text);
			}
		}

		private void GetToolStripItemCollectionTexts(string controlname, ToolStripItemCollection items)
		{
			// Recursing into drop-downs extends the key with each parent item's name, so a nested
			// item gets a key like "Control.Main.menu.File.Open".
			foreach (ToolStripItem tsi in items)
			{
				tsi.Text = GetText(controlname + "." + tsi.Name, tsi.Text);
				if (tsi is ToolStripDropDownItem)
					GetToolStripItemCollectionTexts(controlname + "." + tsi.Name, ((ToolStripDropDownItem)tsi).DropDownItems);
			}
		}

		private void GetGridColumnTexts(string controlname, DataGridViewColumnCollection columns)
		{
			foreach (DataGridViewColumn dgc in columns)
			{
				dgc.HeaderText = GetText(controlname + "." + dgc.Name, dgc.HeaderText);
			}
		}

		public void Load(string path)
		{
			// The true argument lets a byte order mark choose the encoding; files without one are
			// read with Encoding.Default.
			using (StreamReader reader = new StreamReader(path, Encoding.Default, true))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					// Leading whitespace is removed, so indented lines are parsed the same way as
					// unindented ones.
					line = line.TrimStart(new char[] { });
					if (line.Length > 0)
					{
						if (line[0] == '@')
						{
							// Lines starting with '@' are header directives, matched
							// case-insensitively through ToUpper. Only @LANGUAGE and @DESCRIPTION
							// are used; other directives are ignored and never become
							// translations.
							switch (Function.ExtractToken(ref line, "=").ToUpper())
							{
								case "@LANGUAGE":
									LanguageName = line;
									break;
								case "@DESCRIPTION":
									LanguageDescription = line;
									break;
							}
						}
						else
							if (line[0] != '#')
								list.Add(Function.ExtractToken(ref line, "="), line);
					}
				}
			}
		}

		/// <summary>
		/// Removes the entries, the request log, the name and the description. The
		/// UseFullControlName, DisplayWarnings and LogRequests flags keep their values.
		/// </summary>
		public void Clear()
		{
			list.Clear();
			requestlog.Clear();
			LanguageName = String.Empty;
			LanguageDescription = String.Empty;
		}

		public string GetText(string name)
		{
			return GetText(name, name);
		}

		/// <summary>
		/// An empty translation counts as missing. With DisplayWarnings on and no "Ok" key,
		/// GetText("Ok", "OK") returns "[!]OK". The log records the value that is actually
		/// returned, marker included.
		/// </summary>
		public string GetText(string name, string defaultvalue)
		{
			string value;
			string lngvalue = GetString(name);
			
			if (String.IsNullOrEmpty(lngvalue))
				value = ((DisplayWarnings) ? "[!]" : "") + defaultvalue;
			else
				value = lngvalue;

			if (LogRequests)
			{
				this.requestlog.Add(name, value);
			}

			return value;
		}

		public void GetText(Control control)
		{
			control.Text = GetText(GetControlFullName(control), control.Text);
		}

		public void AssignTo(Control control)
		{
			// Text boxes and combo boxes keep their current text, but the loop below still visits
			// their children.
			if (!(control is TextBox) && !(control is ComboBox))
			{
				if (control is ListView)
					GetListViewColumnTexts((ListView)control);
				else if (control is ToolStrip)
					GetToolStripItemCollectionTexts(GetControlFullName(control), ((ToolStrip)control).Items);
				else if (control is DataGridView)
					GetGridColumnTexts(GetControlFullName(control), ((DataGridView)control).Columns);
				else
					GetText(control);
			}

			// Every child is visited whatever its type, so the whole tree under the control is
			// translated.
			foreach (Control subcontrol in control.Controls)
				AssignTo(subcontrol);
		}

		public static string BuildFileName(string path, string applicationname, string languageidentifier)
		{
			// The folder path is followed by the application name, then "." and the identifier
			// when one is given, then ".lng"; for "Tool" this ends in "Tool.de.lng" for "de", or
			// "Tool.lng" for an empty identifier.
			string ret = Function.AddTrailingChar(path, '\\') + applicationname;
			if (!String.IsNullOrEmpty(languageidentifier))
				ret += "." + languageidentifier;
			ret += ".lng";
			return ret;
		}
		
		public string GetControlFullName(Control control)
		{
			string str = control.Name;
			Control ctrl = control.Parent;
			// Walks up the parent chain and prefixes each name, so button "ok" in panel "p" on
			// form "Main" gives "Control.Main.p.ok". With UseFullControlName, the control's
			// ProductName is placed after "Control." as well.
			while (ctrl != null)
			{
				str = ctrl.Name + "." + str;
				ctrl = ctrl.Parent;
			}
			if (UseFullControlName)
				str = control.ProductName + "." + str;
			return "Control." + str;
		}

		#endregion
		#region Properties

		/// <summary>
		/// The key itself is the default, so a missing entry returns its own name, with the warning
		/// marker when DisplayWarnings is on.
		/// </summary>
		public string this[string name]
		{
			get { return GetText(name); }
		}

		public bool UseFullControlName
		{
			get { return this.usefullname; }
			set { this.usefullname = value; }
		}

		public string LanguageName
		{
			get { return this.language; }
			private set { this.language = value; }
		}

		public string LanguageDescription
		{
			get { return this.description; }
			private set { this.description = value; }
		}

		public bool DisplayWarnings
		{
			get { return this.displaywarnings; }
			set { this.displaywarnings = value; }
		}

		public bool LogRequests
		{
			get { return this.logrequests; }
			set { this.logrequests = value; }
		}

		public IVariables RequestLog
		{
			get { return this.requestlog; }
		}
		
		#endregion
	}
}
