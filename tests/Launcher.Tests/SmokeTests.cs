using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Loads()
        {
            Launcher.Profile.Load();
            Assert.Single(Launcher.Profile.Profiles);
        }
    }
}
