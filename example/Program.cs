/*
 * Parses each command-line argument as a barcode scan and prints every resulting item as its type
 * and data, one per line.
 */
using System;
using Syvidex.Barcodes;

namespace Syvidex.Example
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			BarcodeParserEngine engine = new BarcodeParserEngine();
			engine.Parsers.Add(new GS1128BarcodeParser());
			engine.Parsers.Add(new ConsumerBarcodeParser());
			engine.Parsers.Add(new GtinBarcodeParser());
			engine.Parsers.Add(new DefaultBarcodeParser());
			// With no arguments nothing is printed.
			foreach (string scan in args)
				foreach (BarcodeData.Item item in engine.Parse(scan).Items)
					Console.WriteLine(item.Type + ": " + item.Data);
		}
	}
}
