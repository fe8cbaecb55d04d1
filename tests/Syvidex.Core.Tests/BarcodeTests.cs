using Syvidex.Barcodes;
using Xunit;

namespace Syvidex.Core.Tests
{
	public class BarcodeTests
	{
		[Fact]
		public void CheckDigits()
		{
			Assert.Equal('7', Barcode.CalculateCheckSum("590123412345"));
		}
	}
}
