/*
 * Interprets a GIAI-96 EPCCode as filter, partition, company prefix and individual asset reference
 * fields, read and written through the code's bit-range accessors. The partition value picks a row
 * of a per-instance table. That row splits the 82 bits after offset 14 between the company prefix
 * and the asset reference, so both variable fields depend on the current partition. Setting the
 * partition zeroes both variable fields. The ID and tag URNs are built from these fields, and
 * other formats go to the base class.
 */
using System;
using System.Collections.Generic;

namespace Syvidex.EPC
{
	public class GIAI96 : EPCData
	{
		public GIAI96()
			: this(new EPCCode(IdentityType.GIAI96))
		{
		}

		/// <summary>
		/// Row i is used when the partition equals i. It holds the company-prefix width and the
		/// asset-reference width for that partition.
		/// </summary>
		private List<PartitionType> partitiontable = new List<PartitionType>();

		public GIAI96(EPCCode code)
		{
			if (code == null) throw new ArgumentException("The supplied argument is not assigned.", "code");
			if (code.Type != IdentityType.GIAI96) throw new ArgumentException("The supplied code is not a GRAI code.", "code");
			// The default code built by the base constructor is replaced here. The parameterless
			// constructor chains to this one, so both paths fill the same seven rows.
			this.code = code;
			// init partition table
			partitiontable.Add(new PartitionType(40, 42));
			partitiontable.Add(new PartitionType(37, 45));
			partitiontable.Add(new PartitionType(34, 48));
			partitiontable.Add(new PartitionType(30, 52));
			partitiontable.Add(new PartitionType(27, 55));
			partitiontable.Add(new PartitionType(24, 58));
			// Partition 6 gives a 20-bit company prefix at offset 14 and a 62-bit asset reference
			// at offset 34.
			partitiontable.Add(new PartitionType(20, 62));
		}

		public byte FilterValue
		{
			get
			{
				return code.GetByte(8, 3);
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
				return code.GetByte(11, 3);
			}
			set
			{
				if (value < 0 || value > 6) throw new Exception("The Partition value is out of range.");
				// The new partition is written first, so the zeroing below goes through the new
				// table row and leaves no bits of the old split behind.
				code.SetByte(value, 11, 3);
				CompanyPrefix = 0;
				IndividualAssetReference = 0;
			}
		}

		public ulong CompanyPrefix
		{
			get
			{
				// The partition is read from the code on every access. Three partition bits can
				// hold 7, which is past the last row and makes this indexer throw.
				PartitionType partition = partitiontable[Partition];
				// For partition 2, the prefix is read from offset 14 with a width of 34.
				return code.GetUInt64(partition.CompanyPrefixStart, partition.CompanyPrefixLength);
			}
			set
			{
				PartitionType partition = partitiontable[Partition];
				code.SetUInt64(value, partition.CompanyPrefixStart, partition.CompanyPrefixLength);
			}
		}

		public ulong IndividualAssetReference
		{
			get
			{
				PartitionType partition = partitiontable[Partition];
				// For partition 2, the asset reference starts at 14 + 34 = 48 and is 48 bits wide.
				return code.GetUInt64(partition.IndividualAssetReferenceStart, partition.IndividualAssetReferenceLength);
			}
			set
			{
				PartitionType partition = partitiontable[Partition];
				code.SetUInt64(value, partition.IndividualAssetReferenceStart, partition.IndividualAssetReferenceLength);
			}
		}

		#region EPCData Members

		public override string ToUrnString(EpcUrnFormat format)
		{
			switch (format)
			{
				case EpcUrnFormat.ID:
					// The ID form omits the filter value, while the tag form below includes it
					// first.
					return string.Format("urn:epc:id:giai:{0}.{1}", this.CompanyPrefix, this.IndividualAssetReference);
				case EpcUrnFormat.Tag:
					return string.Format("urn:epc:tag:giai-96:{0}.{1}.{2}", this.FilterValue, this.CompanyPrefix, this.IndividualAssetReference);
				default:
					return base.ToUrnString(format);
			}
		}

		public override string ToUrnString()
		{
			return this.ToUrnString(EpcUrnFormat.ID);
		}

		#endregion

		private struct PartitionType
		{
			public byte CompanyPrefixStart;
			public byte CompanyPrefixLength;
			public byte IndividualAssetReferenceStart;
			public byte IndividualAssetReferenceLength;

			public PartitionType(byte companyprefixlength, byte individualassetreferencelength)
			{
				// Only debug builds check that the two widths fill all 82 bits.
				System.Diagnostics.Debug.Assert((companyprefixlength + individualassetreferencelength) == 82, "The specified partitiontype is invalid.");
				CompanyPrefixStart = 14;
				CompanyPrefixLength = companyprefixlength;
				IndividualAssetReferenceStart = (byte)(CompanyPrefixStart + CompanyPrefixLength);
				IndividualAssetReferenceLength = individualassetreferencelength;
			}
		}
	}
}
