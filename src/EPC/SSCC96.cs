/*
 * Interprets an SSCC-96 EPCCode as filter, partition, company prefix and serial reference fields.
 * The partition picks a row that divides the 58 bits after offset 14 between the company prefix
 * and the serial reference. Setting the partition zeroes both. There is no URN override, so URN
 * output uses the base class: raw works and other formats throw.
 */
using System;
using System.Collections.Generic;

namespace Syvidex.EPC
{
	public class SSCC96 : EPCData
	{
		public SSCC96()
			: this(new EPCCode(IdentityType.SSCC96))
		{
		}

		/// <summary>
		/// The row index equals the partition value; each row holds the company-prefix and
		/// serial-reference widths.
		/// </summary>
		private List<PartitionType> partitiontable = new List<PartitionType>();

		public SSCC96(EPCCode code)
		{
			if (code == null) throw new ArgumentException("The supplied argument is not assigned.", "code");
			if (code.Type != IdentityType.SSCC96) throw new ArgumentException("The supplied code is not a SSCC code.", "code");
			// The table is built after the typed code is stored, and the parameterless constructor
			// chains here.
			this.code = code;
			// init partition table
			partitiontable.Add(new PartitionType(40, 18));
			partitiontable.Add(new PartitionType(37, 21));
			partitiontable.Add(new PartitionType(34, 24));
			partitiontable.Add(new PartitionType(30, 28));
			partitiontable.Add(new PartitionType(27, 31));
			partitiontable.Add(new PartitionType(24, 34));
			// Partition 6 gives a 20-bit prefix and a 38-bit serial reference at offset 34.
			partitiontable.Add(new PartitionType(20, 38));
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
				// The new partition goes in first so that the two zeroing writes use its widths.
				code.SetByte(value, 11, 3);
				CompanyPrefix = 0;
				SerialReference = 0;
			}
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
		
		public ulong CompanyPrefix
		{
			get
			{
				// A partition value of 7 has no row and makes this indexer throw.
				PartitionType partition = partitiontable[Partition];
				return code.GetUInt64(partition.CompanyPrefixStart, partition.CompanyPrefixLength);
			}
			set
			{
				PartitionType partition = partitiontable[Partition];
				code.SetUInt64(value, partition.CompanyPrefixStart, partition.CompanyPrefixLength);
			}
		}

		public ulong SerialReference
		{
			get
			{
				PartitionType partition = partitiontable[Partition];
				return code.GetUInt64(partition.SerialReferenceStart, partition.SerialReferenceLength);
			}
			set
			{
				// The limit is 2 raised to the field width: partition 0 has width 18, so 262144
				// and above throw.
				if (value >= 1UL << partitiontable[Partition].SerialReferenceLength)
				{
					throw new Exception("The SerialReference value is to large");
				}
				else
				{
					PartitionType partition = partitiontable[Partition];
					code.SetUInt64(value, partition.SerialReferenceStart, partition.SerialReferenceLength);
				}
			}
		}

		private struct PartitionType
		{
			public byte CompanyPrefixStart;
			public byte CompanyPrefixLength;
			public byte SerialReferenceStart;
			public byte SerialReferenceLength;

			public PartitionType(byte companyprefixlength, byte serialreferencelength)
			{
				// Debug builds check that the widths add up to 58.
				System.Diagnostics.Debug.Assert((companyprefixlength + serialreferencelength) == 58, "The specified partition type is invalid.");
				CompanyPrefixStart = 14;
				CompanyPrefixLength = companyprefixlength;
				SerialReferenceStart = (byte)(CompanyPrefixStart + CompanyPrefixLength);
				SerialReferenceLength = serialreferencelength;
			}
		}
	}
}
