/*
 * Abstract base for INI-style stores of name/value pairs grouped in sections. Derived classes
 * supply the storage, and the two-argument ReadString passes an empty string as the default value.
 */
namespace Syvidex.IO
{
    public abstract class BaseIniFile
    {
        public abstract string ReadString(string section, string name, string defaultvalue);

        public abstract void Write(string section, string name, string value);

        public abstract string[] ReadSection(string section);

        public abstract string[] ReadSections(string mask);

        public string ReadString(string section, string name)
        {
            return ReadString(section, name, "");
        }
    }
}
