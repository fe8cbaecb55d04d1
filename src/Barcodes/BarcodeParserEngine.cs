/*
 * Asks each parser in Parsers in list order and returns the first non-null result; with no
 * parsers, or none that match, it returns null.
 */
using System.Collections.Generic;

namespace Syvidex.Barcodes
{
	public class BarcodeParserEngine : IBarcodeParser
	{
		public BarcodeParserEngine()
		{
			Parsers = new List<IBarcodeParser>();
		}

		#region IBarcodeParser Members

		public BarcodeData Parse(string data)
		{
			BarcodeData result = null;
			foreach (IBarcodeParser parser in Parsers)
			{
				result = parser.Parse(data);
				if (result != null)
					return result;
			}
			return result;
		}

		#endregion

		#region Parsers
		public List<IBarcodeParser> Parsers {
			get; private set; }
		#endregion
	}
}
