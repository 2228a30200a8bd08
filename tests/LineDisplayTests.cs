using DALTEREL;
using Xunit;

namespace DALTEREL.Tests
{
    public class LineDisplayTests
    {
        [Fact]
        public void CommandBeforeOpenLeavesPortNotOpen()
        {
            var display = new LineDisplay();
            display.ClearScreen_B();
            Assert.Equal(-1L, display.ResultCode);
            Assert.Equal("ERR_PORT_NOT_OPEN", display.ResultMessage);
        }
    }
}
