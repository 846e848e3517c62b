using Xunit;

namespace TormeRa.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs() { Assert.Equal(",", Properties.Settings.Default.separator); }
    }
}
