/*
 * AIs    Spec       Content             Notes
 * (01)   a.n.14     EAN/UPC base number
 * (02)   a.n.14     Trade item
 * (10)              Batch number
 * (11)	  n6	     Prod date
 * (13)	  n6	     Pack date 
 * (15)	  n6	     B.b. date
 * (16)	  n6	     Pay date
 * (17)	  n6	     Expiry date
 * (20)   n2	     Prodvar
 * (21)				 Serialnumber
 * (240)			 Supplementary product description
 * (30)		n... 8	 Number of units
 * (310)  n6	     Weight in kg
 * (311)  n6	     Length in m
 * (37)		n... 8	 Number of units in set
 * (3100) n6	     Net weight in kg
 * (3101) n6	     Net weight in kg with one decimal
 * (3102) n6	     Net weight in kg with two decimals
 * (3103) n6	     Net weight in kg with three decimals
 * (3104) n6	     Net weight in kg with four decimals
 * (3105) n6	     Net weight in kg with five decimals
 * (3110) n6	     Length in m
 * (3111) n6	     Length in m with one decimal
 * (3112) n6	     Length in m with two decimals
 * (3113) n6	     Length in m with three decimals
 * (3114) n6	     Length in m with four decimals
 * (3115) n6	     Length in m with five decimals
 * (91-99)          Company internal
 */
using System;
using System.Collections.Generic;

namespace Syvidex.Barcodes
{
    /// <summary>
    /// The character set here marks the end of variable-length fields (AI 10 and 37) during
    /// parsing.
    /// </summary>
    public class Ean128FormatProvider
    {
        private const char DEFAULT_FNC1 = '\'';

        public Ean128FormatProvider()
        {
            this.FunctionCharacter1 = DEFAULT_FNC1;
        }

        public char FunctionCharacter1 { get; set; }

    }

    public class Ean128
    {
        /// <summary>
        /// Application identifiers are consumed left to right. An unrecognised identifier ends
        /// parsing and the rest of the barcode is dropped without error.
        /// </summary>
        static public Ean128 Parse(string barcode, Ean128FormatProvider format)
        {
            Ean128 ean128 = new Ean128();
            string temp;
            // The prefix is removed whenever it starts with "]" or "¨", whatever the symbology
            // letter.
            barcode = Barcode.RemoveIdentifier(barcode);
            while (barcode != String.Empty)
            {
                if (barcode.StartsWith("01") || barcode.StartsWith("02"))
                {
                    barcode = barcode.Remove(0, 2);
                    ean128.Product = Function.ExtractString(ref barcode, 14);
                }
                else if (barcode.StartsWith("310"))
                {
                    // The fourth digit gives the number of decimals: "3102" followed by "001250"
                    // yields 1250 / 10^2 = 12.5.
                    int dec = Convert.ToInt32(barcode[3].ToString());
                    barcode = barcode.Remove(0, 4);
                    int weight = Convert.ToInt32(Function.ExtractString(ref barcode, 6));
                    ean128.NetWeight = weight / Math.Pow(10.0, dec);
                }
                else if (barcode.StartsWith("311"))
                {
                    int dec = Convert.ToInt32(barcode[3].ToString());
                    barcode = barcode.Remove(0, 4);
                    int length = Convert.ToInt32(Function.ExtractString(ref barcode, 6));
                    ean128.Length = length / Math.Pow(10.0, dec);
                }
                else if (barcode.StartsWith("15") || barcode.StartsWith("17"))
                {
                    barcode = barcode.Remove(0, 2);
                    temp = Function.ExtractString(ref barcode, 6);
                    // The date is read as YYMMDD with the year taken as 2000 + YY. Digits that do
                    // not form a valid date make the DateTime constructor throw.
                    ean128.Durability = new DateTime(2000 + Convert.ToInt32(temp.Substring(0, 2)),
                        Convert.ToInt32(temp.Substring(2, 2)),
                        Convert.ToInt32(temp.Substring(4, 2)));
                }
                else if (barcode.StartsWith("10"))
                {
                    barcode = barcode.Remove(0, 2);
                    // Batch is variable-length. It ends at the function character when one is
                    // present; otherwise it takes the rest of the barcode.
                    if (barcode.IndexOf(format.FunctionCharacter1) > -1)
                    {
                        ean128.Batch = Function.ExtractToken(ref barcode, format.FunctionCharacter1.ToString());
                    }
                    else
                    {
                        ean128.Batch = barcode;
                        barcode = String.Empty;
                    }
                }
                else if (barcode.StartsWith("37"))
                {
                    barcode = barcode.Remove(0, 2);
                    if (barcode.IndexOf(format.FunctionCharacter1) > -1)
                        ean128.Pieces = Convert.ToInt32(Function.ExtractToken(ref barcode, format.FunctionCharacter1.ToString()));
                    else
                    {
                        // Convert.ToInt32 throws when the remaining text is not numeric.
                        ean128.Pieces = Convert.ToInt32(barcode);
                        barcode = String.Empty;
                    }
                }
                else if (barcode.StartsWith("00"))
                {
                    barcode = barcode.Remove(0, 2);
                    ean128.SSCC = Function.ExtractString(ref barcode, 18);
                }
                else
                    barcode = String.Empty;

            }
            return ean128;
        }

        static public Ean128 Parse(string barcode)
        {
            return Parse(barcode, new Ean128FormatProvider());
        }

        /// <summary>
        /// Fields whose AI is absent keep their defaults: null strings, 0, and DateTime.MinValue.
        /// </summary>
        public string Product { get; set; }
        public string Batch { get; set; }
        public double NetWeight { get; set; }
        public double Length { get; set; }
        public int Pieces { get; set; }
        public DateTime Durability { get; set; }
        public string SSCC { get; set; }
    }
}
