/*
 * Parses 13-digit codes that start with '2' and whose last character equals
 * Barcode.CalculateCheckSum of the first twelve, returning either a price or a net weight;
 * anything else yields null.
 */
namespace Syvidex.Barcodes
{
	public class ConsumerBarcodeParser : IBarcodeParser
	{
		private bool requireAim;
		
		public ConsumerBarcodeParser(bool requireAim)
		{
			this.requireAim=requireAim;
		}
		
		public ConsumerBarcodeParser() : this(false)
		{
		}
		
		public BarcodeData Parse(string data)
		{
			BarcodeType barcodetype=Barcode.ExtractIdentifier(ref data);
			
			// With requireAim set, only data whose extracted identifier is EanUpc is accepted.
			if(requireAim && barcodetype!=BarcodeType.EanUpc)
				return null;
			
			try
			{
				if(data.Length==13 && data[0]=='2' && Barcode.CalculateCheckSum(data.Substring(0, 12))==data[12])
				{
					BarcodeData result=new BarcodeData();
				
					result.BarcodeType=barcodetype;
					
					result.Add(BarcodeDataType.ConsumerBarcodeData, data.Substring(2, 6));
					
					// Characters 8–11 hold the value and data[1] sets its decimals: for example
					// "0123" with flag '3' gives 0.123, and with flag '2' it stays 123.
					double v=Function.ParseDouble(data.Substring(8, 4));
					
					switch(data[1])
					{
						case '3': v/=1000.0; break;
						case '0': case '4': v/=100.0; break;
						case '1': case '5': v/=10.0; break;
					}

					switch(data[1])
					{
						case '0':
						case '1':
						case '2':
							result.Add(BarcodeDataType.ConsumerBarcodeType, ConsumerBarcodeType.PriceCode);
							result.Add(BarcodeDataType.Price, v);
							break;

						case '3':
						case '4':
						case '5':
							result.Add(BarcodeDataType.ConsumerBarcodeType, ConsumerBarcodeType.WeightCode);
							result.Add(BarcodeDataType.NetWeight, v);
							break;

						// Flags other than 0–5 reject the code even though a value was read.
						default:
							return null;
					}
					
					return result;
				}
				
				return null;
			}
			catch
			{
				// Any exception raised while parsing becomes a null result.
				return null;
			}
		}
	}
}
