using System.Linq;
using Xunit;

namespace Volcanoes.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheMapAndTheDrawerOpensEachScreen()
        {
            using (var device = TestDevice.Launch())
            {
                var screen = device.WaitFor("marker Etna");
                Assert.Contains("activity HomeView", screen);
                Assert.Contains("fragment MapFragment", screen);
                screen = device.Run("up");
                Assert.Contains("drawer open: Map [nav_home]", screen);
                Assert.Contains("My Locations [nav_followers]", screen);
                screen = device.Run("drawer nav_list");
                Assert.Contains("fragment ListFragment", screen);
            }
        }
    }
}
