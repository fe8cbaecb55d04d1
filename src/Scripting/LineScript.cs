using System;
using System.Collections.Generic;
using System.Text;

namespace Syvidex.Scripting
{
    /// <summary>
    /// Represents a simple line-based script parser with variables, macros and supports basic sum-formatting functions.
    /// </summary>
    public class LineScript : AbstractScriptParser
    {
        private const char variabletoken = '$';
        private const char commenttoken = '\'';
        private const char macrotoken = '@';
        /// <summary>
        /// '.' counts as an identifier character, so "$a.b" is one name.
        /// </summary>
        private static string identtokens = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_.";

        private MacroCollection macros;
        private string errorstring = "#ERR#";

        public event LineScriptEventHandler IdentifierFound;

        /// <summary>
        /// Initializes a new instance of LineScript.
        /// </summary>
        public LineScript()
            : this((Variable[])null)
        {
        }

        /// <summary>
        /// Initializes a new instance of LineScript using the supplied variables.
        /// </summary>
        /// <param name="vars"></param>
        public LineScript(params Variable[] vars)
            : base(vars)
        {
            macros = new MacroCollection();
        }

        /// <summary>
        /// Initializes a new instance of LineScript and specifies whether to enable macros, or not.
        /// </summary>
        /// <param name="enablemacros"></param>
        public LineScript(bool enablemacros)
            : this()
        {
            if (enablemacros) AddStandardMacros();
        }

        // extracts a string of valid identifier tokens and returns the token.
        // the original string is returned with the identifier removed.
        private static string ExtractIdentifier(ref string s)
        {
            StringBuilder sb = new StringBuilder();
            while (s != "" && (identtokens.IndexOf(s[0].ToString()) >= 0))
            {
                sb.Append(s[0]);
                s = s.Remove(0, 1);
            }
            // Example: "$\foo" yields the literal text "$foo", because the empty identifier makes
            // Parse emit the token itself.
            if (sb.Length == 0 && s != "" && s[0] == '\\')
            {
                // treat \ as escape character for '$'.
                // remove the first character (the \).
                // the rest of s will be handled by the main Parse method.
                s = s.Remove(0, 1);
            }
            return sb.ToString();
        }

        // extracts the macro parameters as a raw-string and removes it from the original string.
        private string ExtractParameterString(ref string s)
        {
            // The extracted text excludes the outer parentheses. "@PADLEFT(x;5;0)" gives "x;5;0".
            // With no matching ')' nothing is removed and the text stays in the output.
            StringBuilder sb = new StringBuilder(ExtractIdentifier(ref s));
            // assume the closing ')'...
            if (s.Length > 1 && s[0] == '(')
            {
                int x = FindClosingParenthesis(s, 1);
                if (x > -1)
                {
                    sb.Append(s.Substring(1, x - 1));
                    s = s.Remove(0, x + 1);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The search starts just past an opening '(' at depth 1 and returns the matching ')'. For
        /// "(a(b)c)" with start 1 it returns 6; it returns -1 when the parenthesis is unclosed.
        /// </summary>
        private int FindClosingParenthesis(string s, int startindex)
        {
            int inner = 1;
            for (int i = startindex; i < s.Length; i++)
            {
                switch (s[i])
                {
                    case '(': inner++; break;
                    case ')': inner--; break;
                }
                if (inner == 0) return i;
            }
            return -1;
        }

        private int FindParameterSeparator(string s)
        {
            int inner = 0;
            for (int i = 0; i < s.Length; i++)
            {
                switch (s[i])
                {
                    case '(': inner++; break;
                    case ')': inner--; break;
                    case ';': if (inner == 0) return i; break;
                }
            }
            return -1;
        }

        // substitutes identifier with its value.
        // return empty string if the identifier is empty or if it is unknown.
        private string SubstituteIdentifier(ref string s, string identifier)
        {
            // A backslash after a name ends it. "$A\B" gives A's value followed by "B".
            if (s != "" && s[0] == '\\') s = s.Remove(0, 1); // backup escape character. do not specify type, or value.
            Variable var = Variables.GetItem(identifier);
            // Unknown or null variables yield empty text. Dates use yyyyMMddHHmmss, doubles always
            // use '.' as the decimal point whatever the culture, and booleans become 1 or 0.
            if (var == null || var.IsNull) return string.Empty;
            else if (var.Value.GetType() == typeof(DateTime)) return var.DateTimeValue.ToString("yyyyMMddHHmmss");
            else if (var.Value.GetType() == typeof(double)) return var.DoubleValue.ToString().Replace(',', '.');
            else if (var.Value.GetType() == typeof(bool)) return var.BooleanValue ? "1" : "0";
            return var.StringValue;
        }

        private string GetErrorString()
        {
            // The error string is itself parsed, so it may contain variables and macros.
            return Parse(errorstring);
        }

        private string GetDateTimeString(DateTime value, string format)
        {
            // Single letters are intercepted because .NET would read them as standard date
            // formats. W is the weekday with Monday 1 and Sunday 7, w/ww is the week number
            // zero-padded to the format's length, Y is the last digit of the year, and j is the
            // unpadded day of the year.
            switch (format)
            {
                case "": return value.ToShortDateString();
                case "W":
                    int n = (int)value.DayOfWeek;
                    return n == 0 ? "7" : n.ToString();
                case "w":
                case "ww":
                    n = Function.GetNorwegianWeekNumber(value);
                    return n.ToString().PadLeft(format.Length, '0');
                case "Y":
                    n = value.Year;
                    string s = n.ToString();
                    return s.Substring(s.Length - 1, 1);
                case "j":
                    n = value.DayOfYear;
                    return n.ToString();
                default:
                    return value.ToString(format);
            }
        }

        // interprets script and outputs result.
        /// <summary>
        /// Parses a string script representing an instance of LineScript.
        /// </summary>
        /// <param name="script">A string representing an instance of LineScript.</param>
        /// <returns>string</returns>
        public override string Parse(string script)
        {
            StringBuilder sb = new StringBuilder();
            int x;
            while (!String.IsNullOrEmpty(script))
            {
                x = script.IndexOfAny(new char[] { variabletoken, macrotoken });

                if (x < 0)
                {
                    // no more tokens; append the string and return.
                    sb.Append(script);
                    script = "";
                    break;
                }

                char token = script[x];

                // appends everything before token
                sb.Append(script.Substring(0, x));
                // remove everything including token from script
                script = script.Remove(0, x + 1);

                // Names are looked up in upper case.
                string ident = ExtractIdentifier(ref script).ToUpper();

                // A '$' or '@' not followed by an identifier character is kept as literal text.
                if (ident == "")
                {
                    // not a supported token.
                    sb.Append(token);
                }
                else
                {
                    switch (token)
                    {
                        case variabletoken:
                            if (IdentifierFound != null) IdentifierFound(this, new LineScriptEventArgs(LineScriptIdentifierType.Variable, ident, ""));
                            sb.Append(SubstituteIdentifier(ref script, ident));
                            break;
                        case macrotoken:
                            Macro macro = macros.GetMacro(ident);
                            // The argument list is consumed even for an unknown macro, so the call
                            // and its arguments produce no output.
                            string rawparameters = ExtractParameterString(ref script); // will remove macro parameters

                            if (macro != null)
                            {
                                ParamList pl = new ParamList();
                                pl.LineSeparator = ";";
                                int parameterindex = 0;
                                while (rawparameters.Length > 0)
                                {
                                    string s;
                                    int x2 = FindParameterSeparator(rawparameters);
                                    if (x2 > -1)
                                    {
                                        s = rawparameters.Substring(0, x2);
                                        rawparameters = rawparameters.Remove(0, x2 + 1);
                                    }
                                    else
                                    {
                                        s = rawparameters;
                                        rawparameters = string.Empty;
                                    }
                                    // Arguments are expanded before the macro runs, so nested
                                    // calls are evaluated innermost first.
                                    if (!macro.SkipParsing) s = Parse(s);
                                    // Arguments beyond the declared names are dropped, and missing
                                    // ones are simply absent from pl.
                                    if (parameterindex < macro.Parameters.Length) pl.Add(macro.Parameters[parameterindex], s);
                                    parameterindex++;
                                }
                                if (IdentifierFound != null) IdentifierFound(this, new LineScriptEventArgs(LineScriptIdentifierType.Macro, ident, pl.ToString()));
                                sb.Append(macro.Method(this, pl));
                            }
                            break;
                    }
                }
            }
            // A backslash before a line break joins the lines. This is applied to the final text,
            // including macro output.
            return sb.ToString().Replace("\\\r\n", "");
        }

        public void AddStandardMacros()
        {
            macros.Add(new LineScriptMacro(Nul), "NUL");
            macros.Add(new LineScriptMacro(NewLine), "NL");

            macros.Add(new LineScriptMacro(Set), "SET", new string[] { "name", "value" });
            macros.Add(new LineScriptMacro(Get), "GET", new string[] { "name" });
            macros.Add(new LineScriptMacro(StrTrim), "TRIM", new string[] { "value" });
            macros.Add(new LineScriptMacro(StrUpper), "UPPER", new string[] { "value" });
            macros.Add(new LineScriptMacro(StrLower), "LOWER", new string[] { "value" });
            macros.Add(new LineScriptMacro(StrPadLeft), "PADLEFT", new string[] { "value", "length", "char" });
            macros.Add(new LineScriptMacro(StrPadRight), "PADRIGHT", new string[] { "value", "length", "char" });
            macros.Add(new LineScriptMacro(StrDate), "DATE", new string[] { "format" });
            macros.Add(new LineScriptMacro(StrLen), "LEN", new string[] { "value" });
            macros.Add(new LineScriptMacro(StrSub), "SUBSTR", new string[] { "value", "startpos", "length", "direction" });
            macros.Add(new LineScriptMacro(NumAdd), "ADD", new string[] { "value1", "value2" });
            macros.Add(new LineScriptMacro(NumSub), "SUB", new string[] { "value1", "value2" });
            macros.Add(new LineScriptMacro(NumMul), "MUL", new string[] { "value1", "value2" });
            macros.Add(new LineScriptMacro(NumDiv), "DIV", new string[] { "value1", "value2" });
            macros.Add(new LineScriptMacro(FormatNumber), "FNUM", new string[] { "value", "decimals", "hidedecimalseparator", "padding" });
            macros.Add(new LineScriptMacro(FormatDate), "FDATE", new string[] { "date", "format" });
            macros.Add(new LineScriptMacro(If), "IF", new string[] { "value1", "value2", "true", "false" });
            macros.Add(new LineScriptMacro(CreateGuid), "GUID", new string[] { "format" });
        }

        /// <summary>
        /// A collection containg the supported macros.
        /// </summary>
        public LineScript.MacroCollection Macros
        {
            get { return macros; }
        }

        /// <summary>
        /// The error string to return if an error occurs. Default is "#ERR#".
        /// </summary>
        public string ErrorString
        {
            get { return errorstring; }
            set { errorstring = value; }
        }

        // macro method definition
        private string Nul(object sender, IVariables p)
        { return ""; }

        // macro method definition
        private string NewLine(object sender, IVariables p)
        { return "\r\n"; }

        // macro method definition
        private string Set(object sender, IVariables p)
        {
            ((LineScript)sender).Variables.Add(p.GetString("name"), p.GetString("value"));
            return "";
        }

        // macro method definition
        private string Get(object sender, IVariables p)
        {
            return ((LineScript)sender).Variables.GetString(p.GetString("name"));
        }

        // macro method definition
        private string StrTrim(object sender, IVariables p)
        { return p.GetString("value").Trim(); }

        // macro method definition
        private string StrUpper(object sender, IVariables p)
        { return p.GetString("value").ToUpper(); }

        // macro method definition
        private string StrLower(object sender, IVariables p)
        { return p.GetString("value").ToLower(); }

        // macro method definition
        private string StrPadLeft(object sender, IVariables p)
        {
            char c = ' ';
            // Only the first character is used, and an empty char argument falls back to a space.
            if (p.GetString("char").Length > 0) c = p.GetString("char")[0];
            return p.GetString("value").PadLeft(p.GetInteger("length"), c);
        }

        // macro method definition
        private string StrPadRight(object sender, IVariables p)
        {
            char c = ' ';
            if (p.GetString("char").Length > 0) c = p.GetString("char")[0];
            return p.GetString("value").PadRight(p.GetInteger("length"), c);
        }

        // macro method definition
        private string StrDate(object sender, IVariables p)
        {
            try { return GetDateTimeString(DateTime.Now, p.GetString("format")); }
            catch { return GetErrorString(); }
        }

        // macro method definition
        private string StrLen(object sender, IVariables p)
        { return p.GetString("value").Length.ToString(); }

        // macro method definition
        private string StrSub(object sender, IVariables p)
        {
            string s = p.GetString("value");
            // Example with "ABCDEF", startpos 2, length 3: direction 0 gives "BCD", and any other
            // direction counts from the end and gives "CDE". A length of at least the string's
            // length takes everything from startpos, or drops the last startpos-1 characters.
            // Out-of-range values give the error string.
            int i = p.GetInteger("startpos") - 1; // I'm assuming that the number will be supplied as from-one-and-not-from-zero.
            int l = p.GetInteger("length");

            int d = p.GetInteger("direction");
            try
            {
                if (l > 0)
                {
                    if (l < s.Length)
                    {
                        if (d == 0) return s.Substring(i, l);
                        return s.Substring(s.Length - i - l, l);
                    }
                    return d == 0 ? s.Substring(i) : s.Substring(0, s.Length - i);
                }
                return s.Substring(i);
            }
            catch
            {
                return GetErrorString();
            }
        }

        // macro method definition
        private string NumAdd(object sender, IVariables p)
        { return (p.GetDouble("value1") + p.GetDouble("value2")).ToString(); }

        // macro method definition
        private string NumSub(object sender, IVariables p)
        { return (p.GetDouble("value1") - p.GetDouble("value2")).ToString(); }

        // macro method definition
        private string NumMul(object sender, IVariables p)
        { return (p.GetDouble("value1") * p.GetDouble("value2")).ToString(); }

        // macro method definition
        private string NumDiv(object sender, IVariables p)
        {
            // Dividing a double by zero does not throw, so the error string is returned here
            // explicitly.
            if (p.GetDouble("value2") == 0.0) return GetErrorString();
            try { return (p.GetDouble("value1") / p.GetDouble("value2")).ToString(); }
            catch { return GetErrorString(); }
        }

        // macro method definition
        private string FormatNumber(object sender, IVariables p)
        {
            try
            {
                // Example: value 12.345 with 2 decimals gives "12.35" (with ',' in some cultures).
                // Hiding the separator gives "1235", and padding 6 gives "001235".
                string r = p.GetDouble("value").ToString("0." + "".PadLeft(p.GetInteger("decimals"), '0'));
                if (p.GetBoolean("hidedecimalseparator")) r = r.Replace(",", "").Replace(".", "");
                if (p.GetInteger("padding") > 0) r = r.PadLeft(p.GetInteger("padding"), '0');
                return r;
            }
            catch
            {
                return GetErrorString();
            }
        }

        // macro method definition
        private string FormatDate(object sender, IVariables p)
        {
            try
            {
                string s = p.GetString("date").Trim();
                if (s == string.Empty) throw new Exception();
                string f = p.GetString("format").Trim();
                if (f == string.Empty) throw new Exception();
                DateTime d = new DateTime(0);
                // Normal date text is tried first, then the compressed form.
                try { d = DateTime.Parse(s); }
                catch { d = Function.DecodeCompressedDateTimeString(s); }
                return GetDateTimeString(d, f);
            }
            catch
            {
                return GetErrorString();
            }
        }

        // macro method definition
        private string If(object sender, IVariables p)
        {
            try
            {
                // The comparison ignores case.
                if (p.GetString("value1").Equals(p.GetString("value2"), StringComparison.OrdinalIgnoreCase)) return p.GetString("true");
                return p.GetString("false");
            }
            catch
            {
                return GetErrorString();
            }
        }

        // macro method definition
        private string CreateGuid(object sender, IVariables p)
        {
            // The format is upper-cased, and an empty format gives the default hyphenated form. An
            // unknown specifier gives the error string.
            try { return Guid.NewGuid().ToString(p.GetString("format").ToUpper()); }
            catch { return GetErrorString();  }
        }

        /// <summary>
        /// Represents a macro in LineScript.
        /// </summary>
        public class Macro
        {
            private LineScriptMacro method;
            private string[] parameters;
            private string name;
            private bool skipparsing = false;

            /// <summary>
            /// Initializes a new instance of Macro.
            /// </summary>
            /// <param name="method">An instance of LineScriptMacro.</param>
            /// <param name="parameters">An array of strings.</param>
            /// <param name="name"></param>
            public Macro(LineScriptMacro method, string[] parameters, string name)
            {
                this.method = method;
                this.parameters = parameters;
                // Stored upper-cased to match GetMacro's upper-case lookup.
                this.name = name.ToUpper();
            }

            /// <summary>
            /// The method associated with the macro.
            /// </summary>
            public LineScriptMacro Method
            {
                get { return method; }
            }

            /// <summary>
            /// An array of parameters. May be null.
            /// </summary>
            public string[] Parameters
            {
                get { return parameters; }
            }

            /// <summary>
            /// The name of the macro used when parsing LineScript.
            /// </summary>
            public string Name
            {
                get { return name; }
            }

            /// <summary>
            /// Whether to skip parsing the call for variables and macros, default is false.
            /// </summary>
            public bool SkipParsing
            {
                get { return skipparsing; }
                set { skipparsing = value; }
            }

            /// <summary>
            /// Converts the instance to a string representation.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                string par = string.Empty;
                foreach (string s in parameters) par += s + ";";
                par = Function.RemoveTrailingChar(par, ';');
                return name + "(" + par + ")";
            }
        }

        public class MacroCollection : System.Collections.IEnumerable
        {
            private List<Macro> list;

            /// <summary>Initializes a new instance of MacroCollection.</summary>
            public MacroCollection()
            {
                list = new List<Macro>();
            }

            /// <summary>
            /// Adds a new instance of LineScriptMacro including the specified name and parameters.
            /// </summary>
            /// <param name="macro"></param>
            /// <param name="name"></param>
            /// <param name="parameters"></param>
            public void Add(LineScriptMacro macro, string name, string[] parameters)
            {
                list.Add(new Macro(macro, parameters, name));
            }

            /// <summary>
            /// Adds a new instance of LineScriptMacro to the collection, using the method name as the name for the macro,
            /// and no parameters.
            /// </summary>
            /// <param name="macro"></param>
            public void Add(LineScriptMacro macro)
            {
                // The macro is named after the delegate's method.
                Add(macro, macro.Method.Name.ToUpper(), new string[0]);
            }

            /// <summary>
            /// Adds a new instance of LineScriptMacro to the collection, using the supplied name and no parameters.
            /// </summary>
            /// <param name="macro"></param>
            /// <param name="name"></param>
            public void Add(LineScriptMacro macro, string name)
            {
                Add(macro, name, new string[0]);
            }

            /// <summary>
            /// Adds a new instance of LineScriptMacro to the collection, using the method name as the name.
            /// </summary>
            /// <param name="macro"></param>
            /// <param name="parameters"></param>
            public void Add(LineScriptMacro macro, string[] parameters)
            {
                list.Add(new Macro(macro, parameters, macro.Method.Name.ToUpper()));
            }

            /// <summary>
            /// Linear search where the first match wins, so a later macro with the same name is
            /// never found.
            /// </summary>
            public Macro GetMacro(string name)
            {
                name = name.ToUpper();
                foreach (Macro c in list)
                    if (c.Name == name) return c;
                return null;
            }

            public void Clear()
            {
                list.Clear();
            }

            public int Count
            {
                get { return list.Count; }
            }

            public Macro this[int index]
            {
                get { return list[index]; }
            }

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return list.GetEnumerator();
            }

            #endregion
        }
    }

    public class LineScriptEventArgs : EventArgs
    {
        private LineScriptIdentifierType type;
        private string token;
        private string parameters;

        public LineScriptEventArgs(LineScriptIdentifierType type, string token, string parameters)
        {
            this.type = type;
            this.token = token;
            this.parameters = Function.CleanString(parameters);
        }

        public override string ToString()
        {
            switch (type)
            {
                case LineScriptIdentifierType.Macro: return type.ToString() + ": " + token + "(" + parameters + ")";
                case LineScriptIdentifierType.Variable: return type.ToString() + ": " + token;
            }
            return type.ToString();
        }

        public LineScriptIdentifierType IdentifierType
        {
            get { return type; }
        }

        public string Token
        {
            get { return token; }
        }

        public string Parameters
        {
            get { return parameters; }
        }
    }
}
