/*
 * Exposes a GID-96 EPCCode as three fixed-position fields: general manager number (offset 8, 28
 * bits), object class (offset 36, 24 bits) and serial number (offset 60, 36 bits). Each setter
 * rejects a value wider than its field before writing through the EPCCode.
 */
using System;

namespace Syvidex.EPC
{
	public class GID96 : EPCData
	{
		public GID96()
		{
			// Replaces the default code built by the base constructor with one typed GID96.
			code = new EPCCode(IdentityType.GID96);
		}
		
		public GID96(EPCCode code)
		{
			if (code == null) throw new ArgumentException("The supplied argument is not assigned.", "code");
			if (code.Type != IdentityType.GID96) throw new ArgumentException("The supplied code is not a GID code.", "code");
			this.code = code;
		}
		
		public uint GeneralManagerNumber
		{
			get
			{
				return code.GetUInt32(8,28);
			}
			set
			{
				// 0xFFFFFFF is the largest 28-bit value, 268435455.
				if (value > 0xFFFFFFF)
				{
					throw new Exception("The GeneralManagerNumber value is to large");
				}
				code.SetUInt32(value, 8, 28);
			}
		}
		
		public uint ObjectClass
		{
			get
			{
				return code.GetUInt32(36, 24);
			}
			set
			{
				if (value > 0xFFFFFF)
				{
					throw new Exception("The ObjectClass value is to large");
				}
				code.SetUInt32(value, 36, 24);
			}
		}
		
		public ulong SerialNumber
		{
			get
			{
				return code.GetUInt64(60, 36);
			}
			set
			{
				if (value > 0xFFFFFFFFF)
				{
					throw new Exception("The SerialNumber value is to large");
				}
				code.SetUInt64(value, 60, 36);
			}
		}

	}
}
