/*
 * Exercises the barcode layer end to end: check digit helpers, building and reading back in-store
 * price and weight codes, spotting AIM symbology prefixes, reading GS1-128 element strings, and
 * encoding and decoding 96-bit EPC identities. CreateEngine wires four parsers into one
 * BarcodeParserEngine, and EngineReadsScans relies on that list so that each kind of scan finds a
 * parser. Expected values follow from the shown inputs and the GS1 check digit rule, so each case
 * can be traced by hand.
 */
using System;
using Syvidex.Barcodes;
using Syvidex.EPC;
using Xunit;

namespace Syvidex.Core.Tests
{
	public class BarcodeTests
	{
		/// <summary>
		/// Parsers are added in this order; EngineReadsScans expects a consumer price code to come
		/// back as a price with no GTIN, and free text to end up as one untyped item.
		/// </summary>
		internal static BarcodeParserEngine CreateEngine()
		{
			BarcodeParserEngine engine = new BarcodeParserEngine();
			engine.Parsers.Add(new GS1128BarcodeParser());
			engine.Parsers.Add(new ConsumerBarcodeParser());
			engine.Parsers.Add(new GtinBarcodeParser());
			engine.Parsers.Add(new DefaultBarcodeParser());
			return engine;
		}

		[Fact]
		public void CheckDigits()
		{
			// For 590123412345, weighting the digits from the right by 3,1,3,... gives
			// 15+4+9+2+3+4+9+2+3+0+27+5 = 83, and 7 brings that to a multiple of ten; GetCheckSum
			// returns the input with that digit appended.
			Assert.Equal('7', Barcode.CalculateCheckSum("590123412345"));
			Assert.Equal("96385074", Barcode.GetCheckSum("9638507"));
			Assert.Equal('7', Barcode.CalculateCheckSum("10614141123456789"));
			// Non-digit input and the empty string are both refused with an exception.
			Assert.Throws<Exception>(() => Barcode.CalculateCheckSum("12A4"));
			Assert.Throws<Exception>(() => Barcode.CalculateCheckSum(""));
		}

		/// <summary>
		/// In the expected codes the digit after 2 sets the decimals of the four-digit value: 0/1/2
		/// for price mean two/one/no decimals, and 3/4/5 for weight mean three/two/one. So 12.5 at
		/// two decimals is 1250 and 123.4 at one decimal is 1234, while the item number is padded
		/// to six digits.
		/// </summary>
		[Theory]
		[InlineData(ConsumerBarcodeType.PriceCode, 12.5, "200012341250", BarcodeDataType.Price)]
		[InlineData(ConsumerBarcodeType.PriceCode, 150.5, "210012341505", BarcodeDataType.Price)]
		[InlineData(ConsumerBarcodeType.PriceCode, 1500, "220012341500", BarcodeDataType.Price)]
		[InlineData(ConsumerBarcodeType.WeightCode, 1.234, "230012341234", BarcodeDataType.NetWeight)]
		[InlineData(ConsumerBarcodeType.WeightCode, 12.34, "240012341234", BarcodeDataType.NetWeight)]
		[InlineData(ConsumerBarcodeType.WeightCode, 123.4, "250012341234", BarcodeDataType.NetWeight)]
		public void ConsumerBarcodesReadBack(ConsumerBarcodeType type, double value, string code, BarcodeDataType item)
		{
			// With the last argument true the check digit is appended, which is why the expected
			// code goes through GetCheckSum.
			string barcode = Barcode.CreateConsumerBarcode(type, "1234", value, true);
			Assert.Equal(Barcode.GetCheckSum(code), barcode);
			BarcodeData data = new ConsumerBarcodeParser().Parse(barcode);
			Assert.Equal(type, data.GetData(BarcodeDataType.ConsumerBarcodeType));
			Assert.Equal("001234", data.GetData(BarcodeDataType.ConsumerBarcodeData));
			// Values come back as doubles, so they are compared to six decimal places.
			Assert.Equal(value, (double)data.GetData(item), 6);
		}

		[Fact]
		public void ConsumerBarcodeRefusals()
		{
			// Without the check digit the result is twelve digits; a price of 1 at two decimals is
			// written as 0100.
			Assert.Equal("200000010100", Barcode.CreateConsumerBarcode(ConsumerBarcodeType.PriceCode, "1", 1, false));
			// A GTIN type, a seven-character item number, a negative value, a price of 10000 and a
			// weight of 1000 are all refused, since none fits the four-digit layout.
			Assert.Throws<ArgumentException>(() => Barcode.CreateConsumerBarcode(ConsumerBarcodeType.GtinCode, "1", 1, false));
			Assert.Throws<ArgumentException>(() => Barcode.CreateConsumerBarcode(ConsumerBarcodeType.PriceCode, "1234567", 1, false));
			Assert.Throws<ArgumentException>(() => Barcode.CreateConsumerBarcode(ConsumerBarcodeType.PriceCode, "1", -1, false));
			Assert.Throws<ArgumentException>(() => Barcode.CreateConsumerBarcode(ConsumerBarcodeType.PriceCode, "1", 10000, false));
			Assert.Throws<ArgumentException>(() => Barcode.CreateConsumerBarcode(ConsumerBarcodeType.WeightCode, "1", 1000, false));
			// 999.996 rounds to 1000.00, which needs five digits at two decimals, so the code
			// steps down to no decimals: prefix 22 and value 1000. 99.9996 likewise becomes 100.0
			// under prefix 25.
			Assert.Equal("220000011000", Barcode.CreateConsumerBarcode(ConsumerBarcodeType.PriceCode, "1", 999.996, false));
			Assert.Equal("250000011000", Barcode.CreateConsumerBarcode(ConsumerBarcodeType.WeightCode, "1", 99.9996, false));
			// A 29 prefix is not one of the price or weight codes, so the parser returns null
			// rather than throwing.
			Assert.Null(new ConsumerBarcodeParser().Parse("2912345678906"));
			// Built with true, the parser refuses a price code that the default parser reads.
			Assert.Null(new ConsumerBarcodeParser(true).Parse(Barcode.CreateConsumerBarcode(ConsumerBarcodeType.PriceCode, "1", 1, true)));
		}

		[Fact]
		public void IdentifyAimPrefixes()
		{
			// The characters after ] or ¨ pick the symbology, and ]C1 and ¨C1 both mean GS1-128;
			// no prefix, or a prefix cut short, gives None.
			Assert.Equal(BarcodeType.Code39, Barcode.Identify("]A0ABC"));
			Assert.Equal(BarcodeType.Code128, Barcode.Identify("]C0ABC"));
			Assert.Equal(BarcodeType.Ean128, Barcode.Identify("¨C101"));
			Assert.Equal(BarcodeType.EanUpc, Barcode.Identify("]E05901234123457"));
			Assert.Equal(BarcodeType.None, Barcode.Identify("5901234123457"));
			Assert.Equal(BarcodeType.None, Barcode.Identify("]C"));
			string code = "]E05901234123457";
			// ExtractIdentifier returns the same type as Identify and also strips the prefix from
			// the string passed by ref.
			Assert.Equal(BarcodeType.EanUpc, Barcode.ExtractIdentifier(ref code));
			Assert.Equal("5901234123457", code);
		}

		[Fact]
		public void EngineReadsScans()
		{
			BarcodeParserEngine engine = CreateEngine();
			// The elements here are 01 GTIN, 3103 net weight with three decimals (001250 is 1.25)
			// and 15 with date 241231. What follows begins 1A rather than the 10 batch identifier,
			// so no batch is reported.
			BarcodeData data = engine.Parse("]C101057123456789003103001250152412311ABC123'3712");
			Assert.Equal(BarcodeType.Ean128, data.BarcodeType);
			Assert.Equal("05712345678900", data.GetData(BarcodeDataType.Gtin));
			Assert.Equal(1.25, data.GetData(BarcodeDataType.NetWeight));
			Assert.Equal(new DateTime(2024, 12, 31), data.GetData(BarcodeDataType.Durability));
			Assert.Null(data.GetData(BarcodeDataType.Batch));

			// 3112 is length with two decimals, so 000150 is 1.5. The batch after 10 runs up to
			// the apostrophe, which ends a variable-length field, and 37 then gives the count 12.
			data = engine.Parse("]C10105712345678900311200015010ABC123'3712");
			Assert.Equal(1.5, data.GetData(BarcodeDataType.Length));
			Assert.Equal("ABC123", data.GetData(BarcodeDataType.Batch));
			Assert.Equal(12, data.GetData(BarcodeDataType.Pieces));
			Assert.Equal("106141411234567897", engine.Parse("]C100106141411234567897").GetData(BarcodeDataType.Sscc));
			Assert.Equal("05712345678900", engine.Parse("\u00A8C10105712345678900").GetData(BarcodeDataType.Gtin));

			Assert.Equal("5901234123457", engine.Parse("5901234123457").GetData(BarcodeDataType.Gtin));
			data = engine.Parse(Barcode.CreateConsumerBarcode(ConsumerBarcodeType.PriceCode, "1234", 12.5, true));
			Assert.Equal(12.5, data.GetData(BarcodeDataType.Price));
			Assert.False(data.Contains(BarcodeDataType.Gtin));
			// Text that no specific parser takes comes back as one item of type None, holding the
			// data with its prefix removed.
			data = engine.Parse("]A0HELLO");
			Assert.Equal(BarcodeType.Code39, data.BarcodeType);
			Assert.Equal(BarcodeDataType.None, data.Items[0].Type);
			Assert.Equal("HELLO", data.Items[0].Data);
		}

		[Fact]
		public void GtinOptions()
		{
			GtinBarcodeParser parser = new GtinBarcodeParser();
			// An eight-digit code with a correct check digit is read as a GTIN by default;
			// changing its last digit makes the check fail and the parser return null.
			Assert.Equal("96385074", parser.Parse("96385074").GetData(BarcodeDataType.Gtin));
			Assert.Null(parser.Parse("96385075"));
			// Options are read at parse time, so adding EnableGtin8 = false after construction
			// stops eight-digit codes while thirteen-digit codes still pass.
			parser.Options.Add("EnableGtin8", false);
			Assert.Null(parser.Parse("96385074"));
			Assert.NotNull(parser.Parse("5901234123457"));
			// Built with true, the parser refuses the thirteen-digit code that the default parser
			// accepts.
			Assert.Null(new GtinBarcodeParser(true).Parse("5901234123457"));
		}

		[Fact]
		public void Ean128Fields()
		{
			// The format provider makes | the field separator, so the batch AB ends at | before
			// 37. AI 17 fills Durability the same way 15 did in EngineReadsScans.
			Ean128 ean = Ean128.Parse("]C10105712345678900310300125017250101" + "10AB|3712", new Ean128FormatProvider { FunctionCharacter1 = '|' });
			Assert.Equal("05712345678900", ean.Product);
			Assert.Equal(1.25, ean.NetWeight);
			Assert.Equal(new DateTime(2025, 1, 1), ean.Durability);
			Assert.Equal("AB", ean.Batch);
			Assert.Equal(12, ean.Pieces);
			Assert.Equal("106141411234567897", Ean128.Parse("00106141411234567897").SSCC);
			// 3113 is length with three decimals, so 000500 is 0.5.
			Assert.Equal(0.5, Ean128.Parse("3113000500").Length);
		}

		[Fact]
		public void EpcCodes()
		{
			// Partition is set in the initializer, before CompanyPrefix and ItemReference, since
			// in SGTIN-96 it decides how the bits are split between them.
			SGTIN96 sgtin = new SGTIN96 { FilterValue = 3, Partition = 5 };
			sgtin.CompanyPrefix = 614141;
			sgtin.ItemReference = 812345;
			sgtin.SerialNumber = 6789;
			Assert.Equal("3074257BF7194E4000001A85", sgtin.ToString());
			Assert.Equal("urn:epc:id:sgtin:614141.812345.6789", sgtin.ToUrnString());
			// Reading back the hex form recovers the fields, and the Raw URN format wraps the same
			// 24 hex digits.
			SGTIN96 read = new SGTIN96(new EPCCode("3074257BF7194E4000001A85"));
			Assert.Equal(3, read.FilterValue);
			Assert.Equal(812345u, read.ItemReference);
			Assert.Equal("urn:epc:raw:96.x3074257BF7194E4000001A85", read.ToUrnString(EpcUrnFormat.Raw));

			GID96 gid = new GID96 { GeneralManagerNumber = 95100000, ObjectClass = 12345, SerialNumber = 400 };
			Assert.Equal("355AB1C60003039000000190", gid.ToString());
			Assert.Equal(400ul, new GID96(new EPCCode(gid.ToString())).SerialNumber);

			SSCC96 sscc = new SSCC96 { FilterValue = 2, Partition = 5 };
			sscc.CompanyPrefix = 614141;
			sscc.SerialReference = 1234567890;
			SSCC96 ssccread = new SSCC96(new EPCCode(sscc.ToString()));
			Assert.Equal(IdentityType.SSCC96, ssccread.Type);
			Assert.Equal(614141u, ssccread.CompanyPrefix);
			Assert.Equal(1234567890ul, ssccread.SerialReference);
			Assert.Equal(9876543210ul, new SSCC96(new EPCCode("310A4CB016EA12D687000000")).CompanyPrefix);
			sscc.Partition = 0;
			// With partition 0 the serial reference field is too narrow for 1 << 18 (262144), so
			// the setter throws.
			Assert.Throws<Exception>(() => sscc.SerialReference = 1 << 18);

			GRAI96 grai = new GRAI96 { Partition = 6 };
			grai.CompanyPrefix = 951000;
			grai.AssetType = 4711;
			grai.SerialNumber = 5;
			Assert.Equal("urn:epc:id:grai:951000.4711.5", new GRAI96(new EPCCode(grai.ToString())).ToUrnString());

			// Partition 0 leaves room for the twelve-digit company prefix. The Tag URN keeps the
			// filter value 1, while the ID URN drops it.
			GIAI96 giai = new GIAI96 { FilterValue = 1, Partition = 0 };
			giai.CompanyPrefix = 123456789012;
			giai.IndividualAssetReference = 42;
			GIAI96 giairead = new GIAI96(new EPCCode(giai.ToString()));
			Assert.Equal("urn:epc:tag:giai-96:1.123456789012.42", giairead.ToUrnString(EpcUrnFormat.Tag));
			Assert.Equal("urn:epc:id:giai:123456789012.42", giairead.ToUrnString());

			// Each reader refuses a code of another identity type, and a four-digit hex string is
			// too short to be a 96-bit code.
			Assert.Throws<ArgumentException>(() => new SGTIN96(new EPCCode(IdentityType.SSCC96)));
			Assert.Throws<ArgumentException>(() => new GID96(new EPCCode(sgtin.ToString())));
			Assert.Throws<ArgumentException>(() => new EPCCode("3074"));
			// 0x4000000000 is 2^38 and 0x1000000 is 2^24, each one past the 38-bit SGTIN-96 serial
			// and the 24-bit GID-96 object class; partition 7 is also out of range.
			Assert.Throws<Exception>(() => sgtin.SerialNumber = 0x4000000000);
			Assert.Throws<Exception>(() => gid.ObjectClass = 0x1000000);
			Assert.Throws<Exception>(() => sgtin.Partition = 7);
			Assert.Throws<Exception>(() => sscc.ToUrnString(EpcUrnFormat.ID));
		}
	}
}
