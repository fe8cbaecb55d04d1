/*
 * Serves ini-style lookups from a list of lines held in memory, loaded from a file or supplied
 * with SetData. Nothing is written back. Each lookup rescans the list: FindSection locates a
 * header line, and FindName walks the lines after it up to the next header. ReadString,
 * ReadSection and ReadSections build on these. TrimLines and IgnoreEmptyLines affect only
 * ReadSection.
 */
using System;

using System.Collections.Generic;
using System.IO;

namespace Syvidex.IO
{
    /// <summary>
    /// Class with methods for reading data from string arrays or strings parsed as ini file data.
    /// </summary>
    public class IniReader : BaseIniFile
    {
        private List<string> data;
        private bool trimlines = false;
        private bool ignoreemptylines = true;

        public IniReader()
        {
            data = new List<string>();
        }

        /// <summary>
        /// Reads a file into a readonly file object.
        /// </summary>
        /// <param name="filename">Name of ini file.</param>
        public IniReader(string filename)
            : this()
        {
            // The file is read with Encoding.Default, one list entry per line. The finally block
            // closes the reader and the stream even when reading fails.
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs, System.Text.Encoding.Default);
            try
            {
                string s;
                while ((s = sr.ReadLine()) != null)
                    data.Add(s);
            }
            finally
            {
                sr.Close();
                fs.Close();
            }
        }

        private int FindSection(string section)
        {
            string s = "[" + section + "]";
            for (int n = 0; n < data.Count; n++)
                if (data[n].Equals(s, StringComparison.OrdinalIgnoreCase))
                    return n;
            return -1;
        }

        private int FindName(string section, string name)
        {
            if (name == "")
                return -1;
            int i = FindSection(section);
            int e = -1;
            if (i >= 0)
            {
                string s;
                for (int n = i+1; n < data.Count; n++)
                {
                    s = data[n].Trim();
                    // Lines are trimmed before testing, so an indented header ends the search. The
                    // key before '=' is compared without surrounding spaces and
                    // case-insensitively, and the first matching line wins.
                    if (s != "" && s.Substring(0,1) == "[")
                        break; // new section
                    if (string.Compare(Function.ExtractToken(ref s, "=").TrimEnd(),name,true)==0)
                    {
                        e = n;
                        break;
                    }
                }
            }
            return e;
        }

        /// <summary>
        /// Replaces the ini file data with string data.
        /// </summary>
        public void SetData(string value)
        {
            // Only CR LF pairs split lines; a bare line feed stays inside a line.
            SetData(value.Split(new string[] { "\r\n" }, StringSplitOptions.None));
        }

        /// <summary>
        /// Replaces the ini file data with string array data.
        /// </summary>
        public void SetData(string[] values)
        {
            data.Clear();
            foreach (string s in values)
                data.Add(s);
        }


        public override string ReadString(string section, string name, string defaultvalue)
        {
            int e = FindName(section, name);
            if (e >= 0)
            {
                // The value comes from the untrimmed stored line, and no trimming is applied to
                // what ExtractToken leaves.
                string s = data[e];
                Function.ExtractToken(ref s, "=");
                return s;
            }
            else
                return defaultvalue;
        }

        public override string[] ReadSection(string section)
        {
            List<string> values = new List<string>();
            int i=FindSection(section);

            if (i >= 0)
            {
                string s;

                for (int n = i + 1; n < data.Count; n++)
                {
                    // Lines are returned whole, not split into name and value. Without TrimLines,
                    // an indented header does not end the section. A whitespace-only line is also
                    // kept even when IgnoreEmptyLines is set, because it is not empty.
                    if (trimlines)
                        s = data[n].Trim();
                    else
                        s = data[n];

                    if (s != "")
                    {
                        if (s.Substring(0, 1) == "[")
                            break; // new section

                        values.Add(s);
                    }
                    else if (!ignoreemptylines)
                        values.Add(s);
                }
            }
            return values.ToArray();
        }

        public override string[] ReadSections(string mask)
        {
            List<string> sections = new List<string>();

            for (int i = 0; i < data.Count; i++)
            {
                string s = data[i].Trim();
                // After trimming, a line must be at least "[]". The brackets are stripped before
                // the name is matched against the mask.
                if (s.Length >= 2 && s[0] == '[' && s[s.Length - 1] == ']'
                    && Function.StringMatch(s.Substring(1, s.Length - 2), mask))
                    sections.Add(s.Substring(1, s.Length - 2));
            }
            return sections.ToArray();
        }

        public override void Write(string section, string name, string value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool TrimLines
        {
            get { return trimlines; }
            set { trimlines = value; }
        }


        public bool IgnoreEmptyLines
        {
            get { return ignoreemptylines; }
            set { ignoreemptylines = value; }
        }
    }
}
