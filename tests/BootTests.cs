using Xunit;

namespace GameCore.Tests
{
    public class BootTests : GameTest
    {
        [Fact]
        public void StartReachesTheTitleScreen()
        {
            Start("", "frames 60");
            Assert.NotNull(Find("NewGame"));
        }
    }
}
