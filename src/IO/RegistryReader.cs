/*
 * Opens one registry key for reading from a backslash-separated path and reads named values with
 * fallbacks. The constructor maps the first path segment to a root hive, accepting the long names
 * and some short forms, and opens the rest of the path read-only. A path whose first segment is
 * not recognised is opened whole under the current user hive. Every read goes through ReadObject,
 * so a key that could not be opened simply yields the defaults.
 */
using System;
using Microsoft.Win32;

namespace Syvidex.IO
{
    public class RegistryReader : IDisposable
    {
        RegistryKey key = null;

        public RegistryReader(string keyname)
        {
            if (String.IsNullOrEmpty(keyname)) throw new ArgumentException("The specified key name is not valid.", "keyname");

            RegistryKey startkey;
            bool removeroot = true;
            string[] path = keyname.Split('\\');
            switch (path[0].ToUpper())
            {
                case "HKEY_CLASSES_ROOT":
                    startkey = Registry.ClassesRoot;
                    break;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    startkey = Registry.CurrentUser;
                    break;
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    startkey = Registry.LocalMachine;
                    break;
                case "HKEY_USERS":
                    startkey = Registry.Users;
                    break;
                case "HKEY_CURRENT_CONFIG":
                case "KEY_CURRENT_CONFIG":
                    startkey = Registry.CurrentConfig;
                    break;
                default:
                    startkey = Registry.CurrentUser;
                    // Example: "Software\\App" has no known root, so the whole string, first
                    // segment included, is opened under HKEY_CURRENT_USER.
                    removeroot = false;
                    break;
            }
            if (removeroot)
            {
                // Rebuilds the path without its first segment: "HKLM\\Software\\App" becomes
                // "Software\\App", and a bare "HKLM" leaves an empty string.
                keyname = string.Empty;
                for (int i = 1; i < path.Length; i++)
                {
                    keyname += path[i];
                    if (i < path.Length - 1) keyname += "\\";
                }
            }
            key = startkey.OpenSubKey(keyname);
        }

        private object ReadObject(string name, object defaultvalue)
        {
            if (key != null) return key.GetValue(name, defaultvalue);
            else return defaultvalue;
        }

        public string ReadString(string name, string defaultvalue)
        {
            // Non-string values such as DWORDs come back in their ToString form.
            return ReadObject(name, defaultvalue).ToString();
        }

        public string ReadString(string name)
        {
            return ReadString(name, string.Empty);
        }

        public int ReadInt32(string name, int defaultvalue)
        {
            try
            {
                // A stored value that Convert.ToInt32 cannot turn into an int, such as non-numeric
                // text, falls back to the default instead of throwing.
                return Convert.ToInt32(ReadObject(name, defaultvalue));
            }
            catch
            {
                return defaultvalue;
            }
        }

        public int ReadInt32(string name)
        {
            return ReadInt32(name, 0);
        }

        public bool ReadBoolean(string name, bool defaultvalue)
        {
            // The value is read as an int, and only values above zero are true, so 0 and negative
            // numbers read as false. An unreadable value falls back to 1 or 0 from the default.
            return ReadInt32(name, defaultvalue ? 1 : 0) > 0;
        }

        public bool ReadBoolean(string name)
        {
            return ReadBoolean(name, false);
        }

        public void Dispose()
        {
            if (key != null)
                key.Close();
        }
    }
}
