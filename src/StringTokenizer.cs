/*
 * Splits a string into fields. Each GetNext returns the text up to the next delimiter and moves a
 * shared position past it. The delimiter defaults to a single space and may have several
 * characters; a qualifier character, off by default, marks a quoted field that Function.UnQuote
 * extracts. SetData resets the position, and EndReached turns true once every character is
 * consumed.
 */
using System;

namespace Syvidex {
    public class StringTokenizer {
        private string data = "";

        private string globaltoken = " ";
        private char globalqualifier = '\0';

        private int len = 0;
        private int pos = 0;

        public StringTokenizer() {
        }

        public StringTokenizer(string data) {
            SetData(data);
        }

        public StringTokenizer(string data, string token) : this(data) {
            globaltoken = token;
        }

        public StringTokenizer(string data, string token, char qualifier) : this(data, token) {
            globalqualifier = qualifier;
        }

        public void SetData(string data) {
            this.data = data;
            pos = 0;
            len = data.Length;
        }

        public bool EndReached {
            get {
                // E.g. data "a,b" with token ",": GetNext gives "a" (pos 2), then "b" (pos 3 =
                // len); EndReached is then true and GetNext returns "".
                return pos == len;
            }
        }

        public string GetNext() {
            return Extract(globaltoken, globalqualifier);
        }

        public string GetNext(string token) {
            return Extract(token, globalqualifier);
        }

        public string GetNext(string token, char qualifier) {
            return Extract(token, qualifier);
        }

        public char PeekChar() {
            if (pos < len)
                return data[pos];
            else
                return '\0';
        }

        /// <summary>
        /// PeekChar returns '\0' at the end, which is not whitespace, so the loop stops there.
        /// </summary>
        public void Trim() {
            while (char.IsWhiteSpace(PeekChar()) && pos < len)
                pos++;
        }

        private string Extract(string token, char qualifier) {
            if (pos == len)
                return "";
            else {
                string s;
                // pos is recomputed from the length UnQuote leaves in x, and the following Extract
                // call, whose result is dropped, moves pos past the next delimiter.
                if (qualifier != '\0' && data[pos] == qualifier) {
                    var x = data.Substring(pos);
                    s = Function.UnQuote(ref x, qualifier);
                    pos = len - x.Length;
                    Extract(token, '\0');
                }
                else {
                    // Without a further delimiter, the rest of the string becomes the last field.
                    int index = data.IndexOf(token, pos);
                    if (index >= 0) {
                        s = data.Substring(pos, index - pos);
                        pos = index + token.Length;
                    }
                    else {
                        s = data.Substring(pos);
                        pos = len;
                    }
                }
                return s;
            }
        }

        public override string ToString() {
            return data;
        }
    }
}
