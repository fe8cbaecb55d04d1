/*
 * A cursor-based tokenizer over a source string: pos advances through source while len stays
 * fixed. The Get* methods consume one run of a character class (identifier, number, text up to a
 * stop character, quoted text) and then skip the whitespace that follows. Static helpers do the
 * same for a string passed by ref, removing consumed characters from its front. Number runs of
 * digits, minus and dot are handed to Function.ParseDouble.
 */
using System;
using System.Text;

namespace Syvidex.Scripting
{
	public class ScriptParser
	{
		private string source;

		/// <summary>
		/// Minus and dot count as number characters in any position, so "1-2" is collected as a
		/// single run.
		/// </summary>
		public static readonly string CHAR_NUMBERS = "0123456789-.";
		public static readonly string CHAR_LETTERS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ_";
		/// <summary>
		/// Identifier characters include digits and dot, so "a.b1" is one word.
		/// </summary>
		public static readonly string CHAR_IDENT = CHAR_LETTERS + "0123456789.";
		public static readonly string CHAR_WHITESPACE = " \t\r\n";

		public static bool IsNumber(char c)
		{
			return CHAR_NUMBERS.IndexOf(c) > -1;
		}

		public static bool IsLetter(char c)
		{
			return CHAR_LETTERS.IndexOf(c) > -1;
		}

		public static bool IsIdentifier(char c)
		{
			return CHAR_IDENT.IndexOf(c) > -1;
		}

		public static double ExtractNumber(ref string line)
		{
			string number = string.Empty;
			while (line.Length > 0 && CHAR_NUMBERS.IndexOf(line[0]) > -1)
			{
				number += line[0];
				// Consumed characters are removed from the caller's string, so line holds the
				// remainder afterwards.
				line = line.Remove(0, 1);
			}
			return Function.ParseDouble(number);
		}

		public static string ExtractIdentifier(ref string line)
		{
			string result = string.Empty;
			while (line.Length > 0 && CHAR_IDENT.IndexOf(line[0]) > -1)
			{
				result += line[0];
				line = line.Remove(0, 1);
			}
			return result;
		}

		private int pos = 0;
		private int len = 0;

		public ScriptParser(string source)
		{
			this.source = source;
			len = source.Length;
			// Leading whitespace is skipped at construction, so the cursor starts on the first
			// token.
			this.Trim();
		}

		public override string ToString()
		{
			return source.Substring(pos);
		}

		public int Length
		{
			get
			{
				return len - pos;
			}
		}

		public bool IsEmpty
		{
			get
			{
				return this.Length == 0;
			}
		}

		public void Remove()
		{
			pos++;
		}

		public void Remove(int length)
		{
			pos += length;
		}

		public void Clear()
		{
			pos = len;
		}

		/// <summary>
		/// IsEmpty is tested first because IsWhiteSpace peeks and would throw past the end.
		/// </summary>
		public void Trim()
		{
			while (!IsEmpty && IsWhiteSpace) pos++;
		}

		public char Peek()
		{
			// Reads at the cursor without a bounds check, so callers test IsEmpty first.
			return source[pos];
		}

		public char Peek(int pos)
		{
			// The argument is an offset from the cursor and shadows the field, hence this.pos.
			return source[this.pos + pos];
		}

		public string PeekString(int length)
		{
			return source.Substring(pos, length);
		}

		public bool StartsWith(string s)
		{
			// The length test runs first so that PeekString never asks for more than remains.
			return this.Length >= s.Length && this.PeekString(s.Length) == s;
		}

		public char Get()
		{
			char chr = this.Peek();
			pos++;
			return chr;
		}

		/// <summary>
		/// Returns an empty string when the current character is not an identifier character.
		/// </summary>
		public string GetWord()
		{
			StringBuilder sb = new StringBuilder();
			while (!this.IsEmpty && CHAR_IDENT.IndexOf(this.Peek()) > -1) sb.Append(this.Get());
			Trim();
			return sb.ToString();
		}

		public string GetText(params char[] stops)
		{
			StringBuilder sb = new StringBuilder();
			while (!IsEmpty && !Function.ArrayContains(Peek(), stops)) sb.Append(Get());
			// The stop character is consumed but not returned: "key=value" with stop '=' gives
			// "key" and leaves the cursor on "value".
			if (!IsEmpty) Remove();
			Trim();
			return sb.ToString();
		}

		public string GetQuotedText(char quote)
		{
			StringBuilder sb = new StringBuilder();
			// Skips the opening quote, so the cursor must be on it.
			this.Remove();
			while (!IsEmpty)
			{
				char chr = Get();
				if (chr == quote)
				{
					// A doubled quote yields one literal quote: 'it''s' gives it's.
					if (!IsEmpty && this.Peek() == quote)
					{
						sb.Append(chr);
						this.Remove();
					}
					else
					{
						// A single quote closes the text. Without one, the rest of the source is
						// returned.
						break;
					}
				}
				else
					sb.Append(chr);
			}
			Trim();
			return sb.ToString();
		}

		public double GetNumber()
		{
			StringBuilder sb = new StringBuilder();
			while (!IsEmpty && CHAR_NUMBERS.IndexOf(Peek()) > -1) sb.Append(Get());
			Trim();
			return Function.ParseDouble(sb.ToString());
		}

		public bool IsWhiteSpace
		{
			get
			{
				// Peek needs a non-empty parser. Trim guards this with IsEmpty, and other callers
				// must do the same.
				return CHAR_WHITESPACE.IndexOf(this.Peek()) > -1;
			}
		}

		public bool IsNumber_
		{
			get
			{
				// Like IsWhiteSpace, this peeks at the cursor and needs remaining input.
				return CHAR_NUMBERS.IndexOf(this.Peek()) > -1;
			}
		}

		public bool IsLetter_
		{
			get
			{
				return CHAR_LETTERS.IndexOf(this.Peek()) > -1;
			}
		}
	}
}
