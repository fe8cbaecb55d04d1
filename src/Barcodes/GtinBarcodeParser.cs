/*
 * Accepts a barcode string as a GTIN only when it is 8 or 13 characters long and its last
 * character equals the check sum of the characters before it. On success it returns a BarcodeData
 * tagged with the identifier type; otherwise it returns null. Each length can be switched off
 * through Options, and the constructor flag can require the EanUpc identifier.
 */
namespace Syvidex.Barcodes
{
    /// <summary>
    /// Parses GTIN-8 and GTIN-13 barcodes.
    /// </summary>
    public class GtinBarcodeParser : IBarcodeParser, IBarcodeParserWithOptions
    {
        private bool requireAim = false;
        private VariableCollection options;

        public GtinBarcodeParser(bool requireAim)
        {
            this.requireAim = requireAim;
            options = new VariableCollection();
            options["EnableGtin8"] = true;
            options["EnableGtin13"] = true;
        }

        public GtinBarcodeParser()
            : this(false)
        {
        }

        public BarcodeData Parse(string data)
        {
            // ExtractIdentifier takes data by ref, so the length and check sum tests below run on
            // whatever string it leaves.
            BarcodeType type = Barcode.ExtractIdentifier(ref data);
            if (requireAim && type != BarcodeType.EanUpc) return null;
            try
            {
                if ((options.GetBoolean("EnableGtin8") && (data.Length == 8 && Barcode.CalculateCheckSum(data.Substring(0, 7)) == data[7]))
                    || (options.GetBoolean("EnableGtin13") && (data.Length == 13 && (Barcode.CalculateCheckSum(data.Substring(0, 12)) == data[12]))))
                {
                    BarcodeData bd = new BarcodeData();
                    bd.BarcodeType = type;
                    bd.Add(BarcodeDataType.Gtin, data);
                    return bd;
                }
                return null;
            }
            catch
            {
                // Any exception during the checks, for example from a null string, gives null
                // rather than propagating.
                return null;
            }
        }

        public IVariableCollection Options
        {
            get { return options; }
        }
    }
}
