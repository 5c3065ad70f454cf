/*
 * Checks searching from the drawer: volcano names are listed before geocoded places, a tap centres
 * the map on the result, and failed or blank searches leave the screen as it was. Geocoding
 * requests are counted from the services replacement to show when a search asks it.
 */
using System;
using System.Linq;
using System.Threading;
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
                // The query after the command is only spaces.
                Assert.Equal(before, device.Run("search  "));
                Assert.Equal(asked, GeocodeRequests);

                device.Run("drawer nav_search");
                var screen = device.Run("search Me");
                Assert.Matches("row 0: .*\"Merapi\"", screen);
                // Volcano rows come first; the place from geocoding follows with the icon_listred
                // image, and nothing else matches.
                Assert.Contains("row 1: [imageView1] ImageView @drawable/icon_listred; [textView1] TextView \"Mexico City, CDMX, Mexico\"", screen);
                Assert.DoesNotContain("row 2:", screen);
                screen = device.Run("row grid 1");
                // Tapping a place centres the map on its geocoded coordinates at zoom 8, with an
                // info window named after it.
                Assert.Contains("map camera 19.4326,-99.1332 zoom 8", screen);
                Assert.Contains("info window \"Mexico City, CDMX, Mexico\"", screen);

                device.Run("drawer nav_search");
                screen = device.Run("search Sa");
                Assert.Matches("row 0: .*\"Sakurajima\"", screen);
                Assert.Matches("row 1: .*\"Sangay\"", screen);
                screen = device.Run("row grid 0");
                // Tapping a volcano result goes back to the map fragment, centred on that volcano.
                Assert.Contains("fragment MapFragment", screen);
                Assert.Contains("map camera 31.593,130.657 zoom 8", screen);
                Assert.Contains("info window \"Sakurajima\"", screen);
            }
        }

        [Fact]
        public void AFailedSearchKeepsTheResultsTapsSelectAndAFailedPlaceSearchKeepsTheScreen()
        {
            using (var device = TestDevice.Launch())
            {
                device.WaitFor("marker Etna");
                device.Run("drawer nav_search");
                Assert.Matches("row 0: .*\"Etna\"", device.Run("search Etna"));
                var searched = DateTime.Now;
                TestDevice.WithServicesDown(() =>
                {
                    // A submit within a second of the last one is dropped.
                    SpinWait.SpinUntil(() => DateTime.Now > searched.AddSeconds(1.5));
                    // With the services down, the Vesuvius search fails and the Etna results stay,
                    // and tapping Etna still opens its info window.
                    Assert.Matches("row 0: .*\"Etna\"", device.Run("search Vesuvius"));
                    Assert.Contains("info window \"Etna\"", device.Run("row grid 0"));

                    device.Run("drawer nav_followers");
                    device.Run("menu action_editLocation");
                    device.Run("menu action_addLocation");
                    var screen = device.Run("search Naples");
                    // A failed place search on the add-location screen leaves that screen open
                    // without an exception.
                    Assert.Contains("activity LocationSearchActivity", screen);
                    Assert.DoesNotContain("exception:", screen);
                });
            }
        }
    }
}
