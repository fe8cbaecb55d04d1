/*
 * Static helpers for numeric retail barcodes: a Mod10 check digit, a three-character symbology
 * prefix that starts with ']' or '¨', and 12-digit price or weight codes. CreateConsumerBarcode
 * builds its digits and, when asked, appends a check digit through GetCheckSum and
 * CalculateCheckSum. ExtractIdentifier chains Identify and RemoveIdentifier, so the prefix is
 * dropped only when it is recognised. No state is shared between calls.
 */
using System;

namespace Syvidex.Barcodes
{
    /// <summary>
    /// Summary description for Barcode.
    /// </summary>
    public static class Barcode
    {
        /// <summary>
        /// Returns the Mod10 checksum character for the code.
        /// </summary>
        /// <param name="code">String to calculate checksum from</param>
        /// <returns>Checksum character</returns>
        public static char CalculateCheckSum(string code)
        {
            string digits;
            int parity, total, check;
            if (code.Length > 0)
            {
                digits = "0123456789";
                // Weights are assigned from the right: (Length-1)&1 never equals Length&1, so the
                // last character always goes to sums[1] (weight 3), the one before it to sums[0]
                // (weight 1), and so on.
                parity = code.Length & 1;
                int[] sums = { 0, 0 };

                for (int i = code.Length - 1; i > -1; i--)
                {
                    if (digits.IndexOf(code[i]) < 0)
                        throw new Exception("Invalid characters in code.");
                    sums[((i & 1) == parity ? 0 : 1)] += byte.Parse(code[i].ToString());
                }
                total = sums[1] * 3 + sums[0];
                // Example for "123": sums[1] = 3 + 1 = 4 and sums[0] = 2, so total = 14 and check
                // = 6, giving '6'. A total ending in 0 gives check 10, which the next line maps to
                // 0.
                check = 10 - (total % 10);
                return (check > 9 ? 0 : check).ToString()[0];
            }
            else
                throw new Exception("The code is empty.");
        }

        /// <summary>
        /// Returns the original barcode with its Mod10 checksum digit appended.
        /// </summary>
        /// <param name="code">Original barcode</param>
        /// <returns>New barcode with checksum digit appended</returns>
        public static string GetCheckSum(string code)
        {
            return code + CalculateCheckSum(code);
        }

        public static BarcodeType Identify(string code)
        {
            BarcodeType type = BarcodeType.None;
            if (code.Length >= 2 && (code.StartsWith("]") || code.StartsWith("¨")))
                switch (code[1])
                {
                    case 'A': type = BarcodeType.Code39; break;
                    case 'C':
                        // A two-character input such as "]C" has no third character to inspect, so
                        // the result stays None.
                        switch (code.Length > 2 ? code[2] : '\0')
                        {
                            case '0': type = BarcodeType.Code128; break;
                            case '1': type = BarcodeType.Ean128; break;
                        }
                        break;
                    case 'E': type = BarcodeType.EanUpc; break;
                }
            return type;
        }

        public static string RemoveIdentifier(string code)
        {
            // Strips three characters whenever the marker is present, whether or not Identify
            // knows the symbology. ExtractIdentifier strips only recognised prefixes.
            if ((code.StartsWith("]") || code.StartsWith("¨")) && code.Length>=3)
                code = code.Remove(0, 3);
            return code;
        }

        public static BarcodeType ExtractIdentifier(ref string code)
        {
            BarcodeType type = Identify(code);
            if (type != BarcodeType.None)
                code = RemoveIdentifier(code);
            return type;
        }

        public static string CreateConsumerBarcode(ConsumerBarcodeType type, string data, double value, bool addchecksum)
        {
            if (type!=ConsumerBarcodeType.PriceCode && type!=ConsumerBarcodeType.WeightCode)
                throw new ArgumentException("Barcode type not supported.");
            if (data.Length> 6)
                throw new ArgumentException("Barcode data is to long.");
            if (value < 0.0)
                throw new ArgumentException("Negative values is not allowed.");

            data = data.PadLeft(6, '0');

            int f;
            int dec = 0;
            // ix becomes the two-digit prefix. Price codes use 20, 21 or 22 for two, one or zero
            // decimals. Weight codes use 23, 24 or 25 for three, two or one decimal.
            int ix = 20;
            switch (type)
            {
                case ConsumerBarcodeType.PriceCode:
                    if (value > 9999.0)
                        throw new ArgumentException("Value is to high");

                    f = 0;

                    // The rounded value picks the decimal count. For example, 999.99 rounds to
                    // 1000.0, so dec is 0 and the value is written as "1000".
                    if (Math.Round(value, 1) >= 1000.0)
                        dec = 0;
                    else if (Math.Round(value, 2) >= 100.0)
                        dec = 1;
                    else
                        dec = 2;

                    ix = ix + f + (2 - dec);

                    break;
                case ConsumerBarcodeType.WeightCode:
                    if (value > 999.9)
                        throw new ArgumentException("Value is to high");

                    f = 3;

                    if (Math.Round(value, 2) >= 100.0)
                        dec = 1;
                    else if (Math.Round(value, 3) >= 10.0)
                        dec = 2;
                    else
                        dec = 3;

                    ix = ix + f + (3 - dec);

                    break;
            }
            // Example: price 12.5 with data "123" gives dec 2 and ix 20, so the result is "20" +
            // "000123" + "1250", twelve digits. The optional check digit makes thirteen.
            string ret = ix.ToString() + data + FormatDouble(value, 4, dec);

            if (addchecksum)
                return GetCheckSum(ret);
            else
                return ret;
        }

        private static string FormatDouble(double value, int length, int decimals)
        {
            int mult = 1;
            switch (decimals)
            {
                case 1: mult = 10; break;
                case 2: mult = 100; break;
                case 3: mult = 1000; break;
            }
            // Decimal counts outside 1 to 3 leave mult at 1. Convert.ToInt32 rounds to the nearest
            // integer, and PadLeft only pads; it never shortens.
            return Convert.ToInt32(value * mult).ToString().PadLeft(length, '0');
        }
    }
}
