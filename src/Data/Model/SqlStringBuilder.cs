/*
 * Accumulates T-SQL text and records in Modified whether anything was appended; AnalyzeCompare
 * resets it to detect an empty diff. Every line goes through string.Format, even with no args, so
 * literal braces in a statement must be doubled. AppendGo and AppendOpt write the separator lines
 * ExecuteScript splits on, each followed by a blank line.
 */
using System.Text;

namespace Syvidex.Data.Model {
    internal class SqlStringBuilder {
        private const string GO = "GO";
        private const string OPT = "GO --OPT";

        private StringBuilder s;
        private bool modified;

        public SqlStringBuilder() {
            s = new StringBuilder();
            Modified = false;
        }

        public override string ToString() => s.ToString();

        public bool Modified {
            get => modified;
            set => modified = value;
        }

        public void Append(string value, params object[] args) {
            s.Append(string.Format(value, args));
            Modified = true;
        }

        public void AppendLine(string value, params object[] args) {
            s.AppendLine(string.Format(value, args));
            Modified = true;
        }

        public void AppendGo() {
            s.AppendLine(GO);
            s.AppendLine();
            Modified = true;
        }

        public void AppendOpt() {
            s.AppendLine(OPT);
            s.AppendLine();
            Modified = true;
        }

        public void AppendLineWithGo(string value, params object[] args) {
            AppendLine(value, args);
            AppendGo();
        }
    }
}
