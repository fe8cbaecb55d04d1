/*
 * Shared barcode vocabulary: symbology identifiers, the kinds of values a parser reports,
 * consumer-code categories and the parser contracts.
 */
using System;

namespace Syvidex.Barcodes
{
	/// <summary>
	/// BarcodeSymbology repeats these numbers, so a cast between the two enums keeps each value.
	/// </summary>
	[Obsolete]
	public enum BarcodeType
	{
		None=0,
		Code39=1,
		Code128=2,
		Ean128=3,
		EanUpc=4,
	}
	
	public enum BarcodeSymbology
	{
		None=0,
		Code39=1,
		Code128=2,
		Ean128=3,
		EanUpc=4,
		/// <summary>
		/// Alias: GS1_128 and Ean128 are both 3.
		/// </summary>
		GS1_128=Ean128
	}
	
	public enum BarcodeDataType
	{
		None,
		
		Product,
		
		Customer,
		
		Order,
		
		Gtin,
		
		Batch,
		
		Serial,
		
		NetWeight,
		
		Length,
		
		Pieces,
		
		Durability,
		
		Location,
		
		Sscc,
		
		Producer,
		
		Price,
		
		ConsumerBarcodeType,
		
		ConsumerBarcodeData
	}
	
	public enum ConsumerBarcodeType
	{
		None,
		
		PriceCode,
		
		WeightCode,
		
		GtinCode
	}

	public interface IBarcodeParser
	{
		/// <summary>
		/// The parsers shown return null for input they reject.
		/// </summary>
		BarcodeData Parse(string data);
	}
	
	public interface IBarcodeParserWithOptions
	{
		IVariableCollection Options { get; }
	}
}
