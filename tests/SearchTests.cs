using System.Linq;
using Xunit;

namespace Volcanoes.Tests
{
    public class SearchTests
    {
        static int GeocodeRequests => TestDevice.Services.Requests.Count(r => r.Contains("/geocode/json?address="));

        [Fact]
        public void SearchListsVolcanoesThenPlacesAndATapShowsItOnTheMap()
        {
            using (var device = TestDevice.Launch())
            {
                device.WaitFor("marker Etna");
                // A blank query changes nothing and asks nobody. (Each drawer tap opens a new search screen.)
                var before = device.Run("drawer nav_search");
                int asked = GeocodeRequests;
                Assert.Equal(before, device.Run("search  "));
                Assert.Equal(asked, GeocodeRequests);

                device.Run("drawer nav_search");
                var screen = device.Run("search Me");
                Assert.Matches("row 0: .*\"Merapi\"", screen);
                Assert.Contains("row 1: [imageView1] ImageView @drawable/icon_listred; [textView1] TextView \"Mexico City, CDMX, Mexico\"", screen);
                Assert.DoesNotContain("row 2:", screen);
                screen = device.Run("row grid 1");
                Assert.Contains("map camera 19.4326,-99.1332 zoom 8", screen);
                Assert.Contains("info window \"Mexico City, CDMX, Mexico\"", screen);

                device.Run("drawer nav_search");
                screen = device.Run("search Sa");
                Assert.Matches("row 0: .*\"Sakurajima\"", screen);
                Assert.Matches("row 1: .*\"Sangay\"", screen);
                screen = device.Run("row grid 0");
                Assert.Contains("fragment MapFragment", screen);
                Assert.Contains("map camera 31.593,130.657 zoom 8", screen);
                Assert.Contains("info window \"Sakurajima\"", screen);
            }
        }
    }
}
