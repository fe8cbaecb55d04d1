/*
 * Interprets a GRAI-96 EPCCode as filter, partition, company prefix, asset type and serial number
 * fields. The partition value picks a table row that splits the 44 bits after offset 14 between
 * the company prefix and the asset type. The serial number sits at a fixed offset of 58 (14 + 44)
 * and is not affected by the partition. Setting the partition zeroes the prefix and the asset
 * type. Only the ID URN is built here, and other formats fall to the base class.
 */
using System;
using System.Collections.Generic;

namespace Syvidex.EPC
{
	public class GRAI96 : EPCData
	{
		public GRAI96()
			:this(new EPCCode(IdentityType.GRAI96))
		{
		}
		
		/// <summary>
		/// The row index equals the partition value, and each row holds the company-prefix and
		/// asset-type widths.
		/// </summary>
		private List<PartitionType> partitiontable = new List<PartitionType>();
		
		public GRAI96(EPCCode code)
		{
			if (code == null) throw new ArgumentException("The supplied argument is not assigned.", "code");
			if (code.Type != IdentityType.GRAI96) throw new ArgumentException("The supplied code is not a GRAI code.", "code");
			// The parameterless constructor chains here, so the table is always filled after the
			// code is stored.
			this.code = code;
			// init partition table
			partitiontable.Add(new PartitionType(40, 4));
			partitiontable.Add(new PartitionType(37, 7));
			partitiontable.Add(new PartitionType(34, 10));
			partitiontable.Add(new PartitionType(30, 14));
			partitiontable.Add(new PartitionType(27, 17));
			partitiontable.Add(new PartitionType(24, 20));
			// Partition 6 gives a 20-bit prefix and a 24-bit asset type starting at 34.
			partitiontable.Add(new PartitionType(20, 24));
		}

		public byte FilterValue
		{
			get
			{
				return code.GetByte(8,3);
			}
			set
			{
				code.SetByte(value, 8, 3);
			}
		}
		
		public byte Partition
		{
			get
			{
				return code.GetByte(11,3);
			}
			set
			{
				if (value < 0 || value > 6) throw new Exception("The Partition value is out of range.");
				// The partition is stored before the zeroing so that the two writes use the new
				// split.
				code.SetByte(value, 11, 3);
				CompanyPrefix = 0;
				AssetType = 0;
			}
		}
		
		public ulong CompanyPrefix
		{
			get
			{
				// A code whose partition bits hold 7 has no table row, so this indexer throws.
				PartitionType partition = partitiontable[Partition];
				return code.GetUInt64(partition.CompanyPrefixStart, partition.CompanyPrefixLength);
			}
			set
			{
				PartitionType partition = partitiontable[Partition];
				code.SetUInt64(value, partition.CompanyPrefixStart, partition.CompanyPrefixLength);
			}
		}
		
		public uint AssetType
		{
			get
			{
				PartitionType partition = partitiontable[Partition];
				// For partition 0, the asset type starts at 14 + 40 = 54 and is 4 bits wide.
				return code.GetUInt32(partition.AssetTypeStart, partition.AssetTypeLength);
			}
			set
			{
				PartitionType partition = partitiontable[Partition];
				code.SetUInt32(value, partition.AssetTypeStart, partition.AssetTypeLength);
			}
		}
		
		public ulong SerialNumber
		{
			get
			{
				return code.GetUInt64(58, 38);
			}
			set
			{
				// 0x3FFFFFFFFF is the largest 38-bit value, which fills offsets 58 through 95.
				if (value > 0x3FFFFFFFFF)
				{
					throw new Exception("The SerialNumber value is to large");
				}
				code.SetUInt64(value, 58, 38);
			}
		}
		
		public override string ToUrnString(EpcUrnFormat format)
		{
			switch (format)
			{
				case EpcUrnFormat.ID:
					return string.Format("urn:epc:id:grai:{0}.{1}.{2}", this.CompanyPrefix, this.AssetType, this.SerialNumber);
				default:
					return base.ToUrnString(format);
			}
		}
		
		public override string ToUrnString()
		{
			return this.ToUrnString(EpcUrnFormat.ID);
		}

		private struct PartitionType
		{
			public byte CompanyPrefixStart;
			public byte CompanyPrefixLength;
			public byte AssetTypeStart;
			public byte AssetTypeLength;
			
			public PartitionType(byte companyprefixlength, byte assettypelength)
			{
				// Only debug builds assert that the two widths total 44.
				System.Diagnostics.Debug.Assert((companyprefixlength + assettypelength) == 44, "The specified partitiontype is invalid.");
				CompanyPrefixStart = 14;
				CompanyPrefixLength = companyprefixlength;
				AssetTypeStart = (byte)(CompanyPrefixStart + CompanyPrefixLength);
				AssetTypeLength = assettypelength;
			}
		}
	}
}
