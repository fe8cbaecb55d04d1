/*
 * Builds and reads a 24-character license key made of five dash-separated groups: an application
 * code, a day count since a fixed base date, a license number, a company name checksum, and a
 * final checksum over the first 16 characters. ToString packs the fields and Parse reverses that,
 * rejecting keys with the wrong shape or a mismatched final group. A parsed key keeps only the
 * company name checksum, so CompanyNameMatch is how a name is checked against it.
 */
using System;
using System.Text;
using System.Globalization;

namespace Syvidex.Licensing
{
	public sealed class LicenseKey
	{
		string applicationcode = String.Empty;
		string companyname = String.Empty;
		string companynamechecksum = "0000";
		int licenseno = 0;
		DateTime licensedate = new DateTime(2000, 1, 1);
		public LicenseKey()
		{
		}
		public LicenseKey(string applicationcode, int licenseno, string companyname)
		{
			ApplicationCode = applicationcode;
			LicenseNo = licenseno;
			CompanyName = companyname;
		}
		static string EncodeDate(DateTime date)
		{
			// Stores the day count as four hex digits. The LicenseDate setter limits dates to
			// about 36,500 days after the base, which fits in a ushort.
			return GetHexValue((UInt16)(date - new DateTime(2000, 1, 1)).Days);
		}
		static DateTime DecodeDate(string encodeddate)
		{
			int d = Convert.ToInt32(encodeddate, 16);
			return new DateTime(2000, 1, 1).AddDays(d);
		}
		static string GetHexValue(UInt16 value)
		{
			return Convert.ToString(value, 16).PadLeft(4, '0').ToUpper();
		}
		static string FormatCompanyName(string data)
		{
			// Trimming, invariant uppercasing and removing spaces make "a b" and " AB " give the
			// same checksum.
			return data.Trim().ToUpper(CultureInfo.InvariantCulture).Replace(" ", "");
		}
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// PadRight only matters for the default empty code, which becomes "0000", because the
			// setter accepts exactly four characters.
			sb.Append(applicationcode.PadRight(4, '0'));
			sb.Append(EncodeDate(licensedate));
			sb.Append(GetHexValue((UInt16)licenseno));
			sb.Append(companynamechecksum);
			// The final checksum covers the 16 field characters before any dashes exist, which is
			// how Parse checks keydata.Substring(0, 16).
			sb.Append(GetHexValue(Syvidex.Function.GetStringCheckSum(sb.ToString())));
			// Dashes are inserted from the back so earlier insert positions do not shift. They end
			// up at indexes 4, 9, 14 and 19, which is what Parse checks.
			sb.Insert(16, "-");
			sb.Insert(12, "-");
			sb.Insert(8, "-");
			sb.Insert(4, "-");
			return sb.ToString();
		}
		public static LicenseKey Parse(string licensekey)
		{
			if (licensekey.Length == 24 && licensekey[4] == '-' && licensekey[9] == '-' && licensekey[14] == '-' && licensekey[19] == '-')
			{
				string keydata = licensekey.Replace("-", "");
				//checksum check
				if (GetHexValue(Function.GetStringCheckSum(keydata.Substring(0, 16))) == keydata.Substring(16, 4))
				{
					LicenseKey key = new LicenseKey();
					key.applicationcode = keydata.Substring(0, 4);
					key.licensedate = DecodeDate(keydata.Substring(4, 4));
					key.licenseno = Convert.ToInt32(keydata.Substring(8, 4), 16);
					// The key carries only the name's checksum, so the name itself cannot be
					// recovered.
					key.companyname = "";
					key.companynamechecksum = keydata.Substring(12, 4);
					return key;
				}
				else
					throw new Exception("Invalid licence key check sum.");
			}
			else
				throw new Exception("Invalid licence key format.");
		}
		public bool CompanyNameMatch(string companyname)
		{
			return companynamechecksum == GetHexValue(Function.GetStringCheckSum(FormatCompanyName(companyname)));
		}
		public string ApplicationCode
		{
			get
			{
				return applicationcode;
			}
			set
			{
				if (value.Length == 4)
					applicationcode = value;
				else
					throw new Exception("Invalid application code.");
			}
		}
		public int LicenseNo
		{
			get
			{
				return licenseno;
			}
			set
			{
				// The range matches the four hex digits that ToString writes.
				if (value >= 0 && value <= 65535)
					licenseno = value;
				else
					throw new Exception("Invalid licence number.");
			}
		}
		public string CompanyName
		{
			get
			{
				return companyname;
			}
			set
			{
				companyname = value;
				// The checksum is updated together with the name, so ToString always encodes the
				// current name.
				companynamechecksum = GetHexValue(Function.GetStringCheckSum(FormatCompanyName(companyname)));
			}
		}
		public DateTime LicenseDate
		{
			get
			{
				return licensedate;
			}
			set
			{
				if (value >= new DateTime(2000, 1, 1) && value <= new DateTime(2099, 12, 31))
					licensedate = value;
				else
					throw new Exception("Invalid licence date.");
			}
		}
	}
}
