/*
 * Reads and writes ini data through the Win32 profile-string functions, so every call goes to the
 * file named in the constructor and nothing is cached. Reads copy into a fixed byte buffer and
 * decode the returned byte count as code page 1252. Section and key listings come back as
 * null-separated names, which are split one at a time.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace Syvidex.IO
{
    /// <summary>
    /// Reads and writes data from/into a standard windows ini file.
    /// </summary>
    public class IniFile : BaseIniFile
    {
        /// <summary>
        /// Initializes a new instance of the IniFile class.
        /// </summary>
        /// <param name="filename">The path of the ini file that chould be read/written to.</param>
        public IniFile(string filename)
        {
            this.filename = filename;
        }

        #region WindowsAPI-calls
        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, byte[] lpReturnedString, int nSize, string lpFileName);

        [DllImport("kernel32.dll")]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);
        #endregion

        private string filename;

        public override string ReadString(string section, string name, string defaultvalue)
        {
            int maxlength = 255;
            byte[] bytes = new byte[maxlength];
            // The API returns the number of characters copied, not counting the terminating null,
            // so only that many bytes are decoded. Longer values are cut to fit the 255-byte
            // buffer.
            int length = GetPrivateProfileString(section, name, defaultvalue, bytes, maxlength, filename);
            return System.Text.Encoding.GetEncoding(1252).GetString(bytes, 0, length);
        }

        public override void Write(string section, string name, string value)
        {
            if (!WritePrivateProfileString(section, name, value, filename))
                throw new Exception("Unable to write to " + filename + ".");
        }

        public override string[] ReadSection(string section)
        {
            int maxlength = 16384; // allow for up to max 16k of data...
            byte[] bytes=new byte[maxlength];
            // A null key name asks for every key name of the section, each ending in a null. The
            // loop then fetches each value with a separate ReadString call and returns
            // "name=value" strings.
            int length = GetPrivateProfileString(section, null, null, bytes, maxlength, filename);
            string data = System.Text.Encoding.GetEncoding(1252).GetString(bytes, 0, length);
            List<string> values = new List<string>();
            while (data != "")
            {
                string s = Function.ExtractToken(ref data, "\0");
                values.Add(s+"="+ReadString(section,s));
            }
            return values.ToArray();
        }

        public override string[] ReadSections(string mask)
        {
            int maxlength = 16384; // allow for up to max 16k of data...
            byte[] bytes = new byte[maxlength];
            // A null section name asks for all section names in the same null-separated form. A
            // name is kept only if StringMatch accepts it against the mask.
            int length = GetPrivateProfileString(null, null, null, bytes, maxlength, filename);
            string data = System.Text.Encoding.GetEncoding(1252).GetString(bytes, 0, length);
            List<string> sections = new List<string>();
            while (data != "")
            {
                string s = Function.ExtractToken(ref data, "\0");
                if (Function.StringMatch(s, mask))
                    sections.Add(s);
            }
            return sections.ToArray();
        }

        public void RemoveSection(string section)
        {
            // A null key name makes the API delete the whole section.
            if (!WritePrivateProfileString(section, null, null, filename))
                throw new Exception("Unable to write to " + filename + ".");
        }
    }
}
