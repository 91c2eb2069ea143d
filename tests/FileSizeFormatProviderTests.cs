using System.Globalization;
using System.Threading;
using PelsaNex;
using Xunit;

namespace PelsaNex.Tests {
    public class FileSizeFormatProviderTests {
        // The same call that Add and drop make for the list's Size column.
        private static string sizeOf(int bytes) {
            return string.Format(new FileSizeFormatProvider(), "{0:fs}", bytes);
        }

        [Fact]
        public void SizeStepsUpAUnitEvery1024Bytes() {
            // Pins the culture so decimals print with a period; the expected strings would fail
            // under a culture that uses a comma.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("512 bytes", sizeOf(512));
            Assert.Equal("1023 bytes", sizeOf(1023));
            Assert.Equal("1 KB", sizeOf(1024));
            Assert.Equal("1.5 KB", sizeOf(1536));
            Assert.Equal("3.25 MB", sizeOf(3 * 1024 * 1024 + 256 * 1024));
            // 1536 * 1024 * 1024 = 1,610,612,736, which still fits below int.MaxValue.
            Assert.Equal("1.5 GB", sizeOf(1536 * 1024 * 1024));
        }
    }
}
