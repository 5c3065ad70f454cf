/*
 * Checks that the first start on a data folder shows the map with markers and a working drawer. It
 * then checks that three later starts on the same folder each load the VAAC list through a
 * replacement serving with a newly created certificate.
 */
using System.Linq;
using Volcanoes.Services;
using Xunit;

namespace Volcanoes.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheMapAndTheDrawerOpensEachScreenAtEachStart()
        {
            var dir = TestDevice.NewDataDir();
            using (var device = TestDevice.Launch(dir, start: false))
            {
                // Start returns the first screen: the home view with the map fragment and its
                // markers.
                var screen = device.Start();
                Assert.Contains("marker Etna", screen);
                Assert.Contains("marker Kyushu, Japan", screen);
                Assert.Contains("activity HomeView", screen);
                Assert.Contains("fragment MapFragment", screen);
                screen = device.Run("up");
                // The up button opens the drawer, which lists its entries with their ids.
                Assert.Contains("drawer open: Map [nav_home]", screen);
                Assert.Contains("My Locations [nav_followers]", screen);
                screen = device.Run("drawer nav_list");
                Assert.Contains("fragment ListFragment", screen);
            }
            // Later starts on the same folder, each with the new certificate the device program makes at each start.
            for (int start = 0; start < 3; start++)
                TestDevice.WithServicesData(null, () =>
                {
                    using (var device = TestDevice.Launch(dir))
                        Assert.Contains("row 0:", device.Run("drawer nav_vaac"));
                }, ServicesServer.CreateCertificate());
        }
    }
}
