/*
 * Fallback parser that accepts any input. It stores the text left after identifier extraction as
 * one item tagged with the configured data type, which is None by default.
 */
namespace Syvidex.Barcodes
{
	public class DefaultBarcodeParser : IBarcodeParser
	{
		private BarcodeDataType defaultdatatype;
		
		public DefaultBarcodeParser(BarcodeDataType defaultdatatype)
		{
			this.defaultdatatype=defaultdatatype;
		}
		
		public DefaultBarcodeParser() : this(BarcodeDataType.None)
		{
		}
		
		public override string ToString()
		{
			return base.ToString()+"("+defaultdatatype+")";
		}
		
		public BarcodeData Parse(string data)
		{
			BarcodeData result=new BarcodeData();
			result.BarcodeType=Barcode.ExtractIdentifier(ref data);
			result.Items.Add(new BarcodeData.Item(defaultdatatype, data));
			
			return result;
		}
	}
}
