using System;
using System.Text;

namespace Syvidex.EPC
{
    /// <summary>
    /// Provides functionality to handle EPC 96-bits codes.
    /// See more on http://www.epcglobalinc.org
    /// </summary>
    public class EPCCode
    {
        /// <summary>
        /// One character per bit, most significant first; SetBits keeps the length at 96.
        /// </summary>
        private string code;
        private static int bitstringlength = 96;
        private static int hexstringlength = bitstringlength / 4;

        /// <summary>
        /// Initializes e new instance of the EPCCode class.
        /// </summary>
        public EPCCode()
        {
            // Starts as 96 zero bits so the getters and setters work before any Parse.
            code = string.Empty.PadRight(bitstringlength, '0');
        }

        /// <summary>
        /// Initializes a new instance of the EPCCode class of the specified type, if any.
        /// </summary>
        /// <param name="type">The EPC code identity type.</param>
        public EPCCode(IdentityType type)
            : this()
        {
            Type = type;
        }

        /// <summary>
        /// Initializes a new instance of the EPCCode class with the specified 96-bits hex value.
        /// </summary>
        /// <param name="epccode">An 24-characters hex string.</param>
        public EPCCode(string epccode) : this()
        {
            Parse(epccode);
        }

        /// <summary>
        /// Parses the supplied 96-bits EPC code.
        /// </summary>
        /// <param name="epccode">An 24-characters hex string.</param>
        public void Parse(string epccode)
        {
            // Conversion finishes before assignment, so a failed parse leaves the previous bits in
            // place.
            code = ConvertToBits(epccode);
        }

        /// <summary>
        /// Gets a string containing the bits specified by length and startindex.
        /// </summary>
        /// <param name="startindex">The first bit to return.</param>
        /// <param name="length">The length of the returned bit string.</param>
        /// <returns></returns>
        public string GetBits(int startindex, int length)
        {
            if (code == "") throw new Exception("The code contains no data.");
            // Only the upper bound is checked here; a negative index fails in Substring instead.
            if (startindex + length > bitstringlength) throw new ArgumentException("The supplied argument values exceeds the length of the code.");
            return code.Substring(startindex, length);
        }

        /// <summary>
        /// Gets a string containing this EPC code value expressed in bits.
        /// </summary>
        /// <returns></returns>
        public string GetBits()
        {
            if (code == "") throw new Exception("The code contains no data.");
            return code;
        }

        /// <summary>
        /// Sets a string of bits, starting at the specified index, in this EPC code.
        /// </summary>
        /// <param name="value">The string of bits.</param>
        /// <param name="startindex">The index where to start inserting the supplied bit string.</param>
        public void SetBits(string value, int startindex)
        {
            // Overwrites value.Length bits from startindex, e.g. SetBits("11", 94) replaces the
            // last two bits. A span past the end throws in Substring.
            code = code.Substring(0, startindex) + value + code.Substring(startindex + value.Length);
            if (code.Length != bitstringlength) throw new Exception("Internal error.");
        }

        /// <summary>
        /// Returns a String that represents this EPC in hex.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ConvertToHex(code);
        }

        /// <summary>
        /// Converts a 96-bits hex string to a 96-bits bit-string.
        /// </summary>
        /// <param name="hexstring">The hex string to convert to a bit-string.</param>
        /// <returns></returns>
        public static string ConvertToBits(string hexstring)
        {
            // Each hex pair becomes one byte padded to eight bits, so 24 digits give 12 bytes, 96
            // bits. E.g. "3A" -> 58 -> "00111010". Non-hex characters throw FormatException.
            if (hexstring.Length != hexstringlength) throw new ArgumentException("Invalid argument.", "hexstring");
            StringBuilder sb = new StringBuilder();
            for (int n = 0; n < hexstringlength; n += 2)
            {
                sb.Append(Convert.ToString(Convert.ToByte(hexstring.Substring(n, 2), 16), 2).PadLeft(8, '0'));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Converts a 96-bits bit-string to a 96-bits hex string.
        /// </summary>
        /// <param name="bitstring">The bit-string to convert to its hex representation.</param>
        /// <returns></returns>
        public static string ConvertToHex(string bitstring)
        {
            if (bitstring.Length != bitstringlength || !IsValidBitString(bitstring)) throw new ArgumentException("Invalid argument.", "bitstring");
            StringBuilder sb = new StringBuilder();
            for (int n = 0; n < bitstringlength; n += 8)
            {
                // PadLeft keeps the leading zero, e.g. "00001010" -> "a" -> "0A" after ToUpper.
                sb.Append(Convert.ToString(Convert.ToByte(bitstring.Substring(n, 8), 2), 16).PadLeft(2, '0'));
            }
            return sb.ToString().ToUpper();
        }

        private static bool IsValidBitString(string bitstring)
        {
            foreach(char c in bitstring)
            {
                if (c != '0' && c != '1') return false;
            }
            return true;
        }

        /// <summary>
        /// Pads with leading zeros or keeps only the rightmost, low-order bits. E.g. 300 into 8
        /// bits: "100101100" -&gt; "00101100", which is 44.
        /// </summary>
        private static string AdjustBitStringLength(string bitstring, int length)
        {
            if (bitstring.Length < length) return bitstring.PadLeft(length, '0');
            else if (bitstring.Length > length) return bitstring.Substring(bitstring.Length - length);
            return bitstring;
        }

        /// <summary>
        /// A read with more significant bits than the return type holds throws OverflowException.
        /// </summary>
        public byte GetByte(int startindex, int length)
        {
            return Convert.ToByte(GetBits(startindex, length), 2);
        }

        public uint GetUInt32(int startindex, int length)
        {
            return Convert.ToUInt32(GetBits(startindex, length), 2);
        }

        public ulong GetUInt64(int startindex, int length)
        {
            return Convert.ToUInt64(GetBits(startindex, length), 2);
        }

        public void SetByte(byte value, int startindex, int length)
        {
            SetBits(AdjustBitStringLength(Convert.ToString(value, 2), length), startindex);
        }

        public void SetUInt32(uint value, int startindex, int length)
        {
            // The cast keeps the value and selects the Convert.ToString overload that takes a
            // base.
            SetBits(AdjustBitStringLength(Convert.ToString((long)value, 2), length), startindex);
        }

        public void SetUInt64(ulong value, int startindex, int length)
        {
            // Values above long.MaxValue turn negative, but base 2 then prints the 64-bit two's
            // complement, which is the same bit pattern.
            SetBits(AdjustBitStringLength(Convert.ToString((long)value, 2), length), startindex);
        }

        public IdentityType Type
        {
            // The first eight bits hold the identity type.
            get { return (IdentityType)GetByte(0, 8); }
            set { SetByte((byte)value, 0, 8); }
        }
    }
}
