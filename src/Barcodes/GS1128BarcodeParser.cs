/*
 * Parses an EAN-128 scan into a BarcodeData of typed values by repeatedly matching an
 * application-identifier prefix at the front of the remaining text, removing it and consuming its
 * value. Fixed-length values are cut by count, while batch and piece values end at the format's
 * FunctionCharacter1 or at the end of the text. An unrecognised prefix ends parsing and keeps the
 * values gathered so far.
 */
using System;
using System.Collections.Generic;

namespace Syvidex.Barcodes
{
	public class GS1128BarcodeParser : IBarcodeParser
	{
		private Ean128FormatProvider format;

		public GS1128BarcodeParser(Ean128FormatProvider format)
		{
			this.format = format;
		}
		public GS1128BarcodeParser()
			: this(new Ean128FormatProvider())
		{ }

		#region IBarcodeParser Members

		public BarcodeData Parse(string data)
		{
			// Any other barcode type yields null, which lets BarcodeParserEngine move on to its
			// next parser.
			if (Barcode.ExtractIdentifier(ref data) != BarcodeType.Ean128)
				return null;
			BarcodeData result = new BarcodeData();
			result.BarcodeType = BarcodeType.Ean128;

			while (data.Length > 0)
			{
				#region "01" or "02" (Gtin)
				if(data.StartsWith("01") || data.StartsWith("02"))
				{
					data = data.Remove(0, 2);
					result.Add(BarcodeDataType.Gtin, Function.ExtractString(ref data, 14));
				}
				#endregion
				#region "310" or "311"
				else if(data.StartsWith("310"))
				{
					// The fourth digit is the decimal count: "3102" followed by "000125" gives 125
					// / 10^2 = 1.25.
					int decimals = Convert.ToInt32(data[3].ToString());
					data = data.Remove(0, 4);
					double value = Convert.ToDouble(Function.ExtractString(ref data, 6));
					result.Add(BarcodeDataType.NetWeight, value / Math.Pow(10.0, decimals));
				}
				else if(data.StartsWith("311"))
				{
					int decimals = Convert.ToInt32(data[3].ToString());
					data = data.Remove(0, 4);
					double value = Convert.ToDouble(Function.ExtractString(ref data, 6));
					result.Add(BarcodeDataType.Length, value / Math.Pow(10.0, decimals));
				}
				#endregion
				#region "15" or "17" (Durability)
				else if(data.StartsWith("15") || data.StartsWith("17"))
				{
					data = data.Remove(0, 2);
					string day = Function.ExtractString(ref data, 6);
					// The six digits are read as YYMMDD, with the year always placed between 2000
					// and 2099.
					result.Add(BarcodeDataType.Durability, new DateTime(
						2000 + Convert.ToInt32(day.Substring(0, 2)),
						Convert.ToInt32(day.Substring(2, 2)),
						Convert.ToInt32(day.Substring(4, 2))));
				}
				#endregion
				#region "10" (Batch)
				else if(data.StartsWith("10"))
				{
					data = data.Remove(0, 2);
					// Without a separator the batch runs to the end of the text, and clearing data
					// also ends the loop.
					if(data.IndexOf(format.FunctionCharacter1) > -1)
						result.Add(BarcodeDataType.Batch, Function.ExtractToken(ref data, format.FunctionCharacter1.ToString()));
					else
					{
						result.Add(BarcodeDataType.Batch, data);
						data = string.Empty;
					}
				}
				#endregion
				#region "37" (Pieces)
				else if(data.StartsWith("37"))
				{
					data = data.Remove(0, 2);
					if(data.IndexOf(format.FunctionCharacter1) > -1)
						result.Add(BarcodeDataType.Pieces, Convert.ToInt32( Function.ExtractToken(ref data, format.FunctionCharacter1.ToString()) ) );
					else
					{
						result.Add(BarcodeDataType.Pieces, Convert.ToInt32(data));
						data = string.Empty;
					}
				}
				#endregion
				#region "00" (Sscc)
				else if(data.StartsWith("00"))
				{
					data = data.Remove(0, 2);
					// An SSCC value is a fixed 18 characters after its two-digit prefix.
					result.Add(BarcodeDataType.Sscc, Function.ExtractString(ref data, 18));
				}
				#endregion
				#region Unknown barcode. Stop parsing
				else
					data = string.Empty;
				#endregion
			}
			return result;
		}

		#endregion
	}
}
