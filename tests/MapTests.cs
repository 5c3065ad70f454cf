/*
 * Drives the app with text commands on a device from TestDevice.Launch and checks the screen text
 * each command returns. Each test starts its own device on a new data folder and disposes it at
 * the end, while all tests share one services replacement. The tests cover map markers and
 * overlays, the legend, quake filtering, the view across the 180th meridian, centring from
 * details, and airport details.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Volcanoes.Tests
{
    public class MapTests
    {
        [Fact]
        public void MapShowsVolcanoesLayersAndLegendAndInfoWindowOpensDetails()
        {
            using (var device = TestDevice.Launch())
            {
                // Waits until both a volcano marker and a quake marker whose title starts with
                // Magnitude are on screen, so the asserts below see the map with both layers
                // drawn.
                var screen = device.WaitFor(s => s.Contains("marker Etna") && s.Contains("blank \"Magnitude"));
                Assert.Contains("marker Etna at 37.748,14.999 @drawable/RedIcon \"Active This Week\"", screen);
                Assert.Contains("marker Stromboli at 38.789,15.213 @drawable/activo \"Active This Week\"", screen);
                Assert.Contains("marker Vesuvius at 40.821,14.426 @drawable/inactivo \"Potentially Active\"", screen);
                Assert.DoesNotContain("marker Kilauea", screen);
                // Ash areas in the legend's colours: observed and 12 h e34c26, 6 h light red, 18 h dark red.
                Assert.Matches(new Regex(@"lines [1-9]\d*, areas [1-9]\d* \(fill (#55(E34C26|FF8080|8B0000)(, )?)+\), circles 5 \(radii km 10, 20, 30, 40, 50\)"), screen);
                // The pattern would also pass with a single colour, so this line requires at least
                // one area in the 6 h light red.
                Assert.Contains("#55FF8080", screen);

                screen = device.Run("menu action_legend");
                Assert.Contains("dialog \"Map Legend\"", screen);
                Assert.Contains("TextView \"Aviation code red\"", screen);
                device.Run("dialog dismiss");

                screen = device.Run("map info Etna");
                Assert.Contains("activity DetailsActivity title \"Etna\"", screen);
            }
        }

        [Fact]
        public void QuakesStayAfterProFeaturesAndAWatchedPlaceAddsItsSmallerQuakes()
        {
            using (var device = TestDevice.Launch())
            {
                device.Run("drawer nav_pro");
                device.Run("pref quakes_magnitude 3 and more");
                var screen = device.Run("up");
                Assert.Contains("marker Kyushu, Japan at 31.42,130.87 @drawable/mag5blank", screen);
                // Even with the lower minimum, the Southern Alaska quake is expected to be absent
                // until Anchorage is added as a watched place below.
                Assert.DoesNotContain("marker Southern Alaska", screen);

                device.Run("drawer nav_followers");
                device.Run("menu action_editLocation");
                device.Run("menu action_addLocation");
                device.Run("search Anchorage");
                device.Run("row grid 0");
                screen = device.Run("drawer nav_home");
                // The added place brings in the magnitude 3.8 quake with the mag3blank icon, and
                // the earlier Kyushu quake stays.
                Assert.Contains("marker Southern Alaska at 61.3,-150.1 @drawable/mag3blank \"Magnitude 3.8", screen);
                Assert.Contains("marker Kyushu, Japan", screen);
            }
        }

        [Fact]
        public void MapAcrossThe180thMeridianShowsVolcanoesOnBothSides()
        {
            using (var device = TestDevice.Launch())
            {
                device.WaitFor("marker Etna");
                // Centres the camera just west of the 180th meridian at zoom 6, so the view spans
                // longitudes of both signs: 179.58 and 178.543 east, and 178.794 west.
                var screen = device.Run("map camera 51.9 -179.5 6");
                Assert.Contains("marker Semisopochnoi at 51.93,179.58 @drawable/activo", screen);
                Assert.Contains("marker Little Sitkin at 51.95,178.543", screen);
                Assert.Contains("marker Gareloi at 51.79,-178.794", screen);
                Assert.DoesNotContain("marker Etna", screen);
            }
        }

        [Fact]
        public void LocateFromDetailsCentresTheMapWithTheInfoWindow()
        {
            using (var device = TestDevice.Launch())
            {
                device.WaitFor("marker Stromboli");
                device.Run("map info Stromboli");
                // The details screen's home menu item returns to the map, centred on Stromboli's
                // coordinates at zoom 8 with its info window open.
                var screen = device.Run("menu homeMenu");
                Assert.Contains("map camera 38.789,15.213 zoom 8", screen);
                Assert.Contains("info window \"Stromboli\"", screen);
            }
        }

        [Fact]
        public void AirportDetailsShowTheAirportAndHideButtonsForEmptyPages()
        {
            using (var device = TestDevice.Launch())
            {
                device.WaitFor("marker Etna");
                var screen = device.Run("map info Catania-Fontanarossa Airport");
                Assert.Contains("activity AirportDetailActivity", screen);
                foreach (var text in new[] { "\"LICC\"", "\"CTA\"", "[cityTextView] TextView \"Catania\"", "\"12 m\"", "\"2,436 m\"", "\"7,914,000\"", "[distanceToAirportTextBox] TextView \"4 km\"" })
                    Assert.Contains(text, screen);

                screen = device.Run("tap showDetailButton");
                Assert.Contains("activity InfoActivity", screen);
                Assert.Contains("WebView url https://en.wikipedia.org/wiki/Catania%E2%80%93Fontanarossa_Airport", screen);

                device.Run("back");
                device.Run("back");
                // Sets the device position, from which the airport distance is measured, so Naples
                // airport reads 101 km rather than a distance from the earlier position.
                device.Run("position 40.0 14.0");
                device.Run("drawer nav_home");
                Assert.Contains("[distanceToAirportTextBox] TextView \"101 km\"", device.Run("map info Naples International Airport"));

                device.Run("back");
                device.Run("map camera 19.72 -155.05 8");
                screen = device.Run("map info Hilo International Airport");
                Assert.Contains("[nameTextView] TextView \"Hilo International Airport\"", screen);
                // For this airport the screen is expected to have neither the details button nor
                // the website button.
                Assert.DoesNotContain("showDetailButton", screen);
                Assert.DoesNotContain("websiteButton", screen);
            }
        }
    }
}
