using Xunit;

namespace HealthMonitor.Tests
{
    public class FingerPrintTests
    {
        [Fact]
        public void ValueIsTheSame32BytesEachTime()
        {
            // The licence check XORs it with a SHA-256 hash, which needs 32 bytes.
            byte[] value = FingerPrint.Value();

            Assert.Equal(32, value.Length);
            Assert.Equal(value, FingerPrint.Value());
        }
    }
}
