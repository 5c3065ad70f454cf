/*
 * Drives one device through a volcano's details screen and checks what it shows and where its
 * buttons lead. The first test reads Fuego's coordinates, distance and links, then Etna's report
 * and webcam, and then goes through the ash advisory purchase twice against a store that never
 * completes a payment. The second test follows the info page's menu item: a page loaded from a URL
 * offers the browser, while an HTML report offers to locate its volcano on the map. Each step
 * depends on the screen the previous step left open, so the "back" and "up" calls cannot be
 * dropped or reordered.
 */
using Xunit;

namespace Volcanoes.Tests
{
    public class DetailsTests
    {
        [Fact]
        public void DetailsShowCoordinatesDistanceAndPagesWithTheAshAlertLocked()
        {
            using (var device = TestDevice.Launch())
            {
                device.WaitFor("marker Etna");
                device.Run("map camera 14.47 -90.88 8");
                var screen = device.Run("map info Fuego");
                // The seconds come from the decimal part: 0.473° × 60 = 28.38', then 0.38' × 60 =
                // 22.8", giving 14°28'22.800"N.
                Assert.Contains("[txtLatitude] TextView \"14.473 (14°28'22.800\"N)\"", screen);
                // 0.88° alone is 52'48". The pattern accepts any seconds from 40 to 49.999, so the
                // stored longitude may have more decimals than the two shown.
                Assert.Matches("\\[txtLongitude\\] TextView \"-90.88 \\(90°52'4\\d\\.\\d{3}\"W\\)\"", screen);
                // The distance does not follow the camera, which sits on Fuego. The two spaces
                // before the unit are part of the expected text.
                Assert.Contains("[txtDistance] TextView \"10,385  km\"", screen);
                // Fuego has no ash advisory, so its details screen has no ash button.
                Assert.DoesNotContain("btnAshAlert", screen);
                Assert.Contains("WebView url https://volcano.oregonstate.edu/fuego", device.Run("tap btnMoreInfo"));
                device.Run("back");
                // The first back closes the web page and the second closes Fuego's details.
                device.Run("back");

                device.Run("map camera 37.5 15.09 5");
                screen = device.Run("map info Etna");
                Assert.Contains("[txtDistance] TextView \"29  km\"", screen);
                Assert.Contains("WebView html <p>INGV reported Strombolian activity", device.Run("tap btnActivityDetails"));
                device.Run("back");
                Assert.Contains("WebView url https://webcam.example/etna", device.Run("tap btnWebcam"));
                device.Run("back");

                // The store answers unpaid: neither the pack nor the single item unlocks the advisory.
                foreach (var upgrade in new[] { "positive", "negative" })
                {
                    screen = device.Run("tap btnAshAlert");
                    Assert.Contains("dialog \"Make a Purchase\": Ash advisory details are a paid feature. Would you like to buy them for $2.99?", screen);
                    device.Run("dialog positive");
                    Assert.Contains("dialog \"Upgrade\"", device.Screen);
                    device.Run("dialog " + upgrade);
                }
                // The store's replies come in after the dialogs close, so the test waits for both
                // failures to be recorded.
                screen = device.WaitFor("recorded: store: purchase of volcanoes_ash not completed");
                Assert.Contains("recorded: store: purchase of volcanoes_pack not completed", screen);
                Assert.Contains("dialog \"Make a Purchase\"", device.Run("tap btnAshAlert"));
                Assert.Contains("activity DetailsActivity", device.Screen);
            }
        }

        [Fact]
        public void InfoPageMenuOpensTheBrowserForAUrlAndLocatesForHtml()
        {
            using (var device = TestDevice.Launch())
            {
                device.WaitFor("marker Etna");
                device.Run("map info Etna");
                device.Run("tap btnMoreInfo");
                // A page loaded from a URL offers a browser item in its menu.
                Assert.Contains("menu: View in Browser [action_custom_button]", device.Screen);
                var screen = device.Run("menu action_custom_button");
                Assert.Contains("intent sent: android.intent.action.VIEW https://volcano.example/etna.html", screen);

                // Two ups lead back out of the page and the details before the drawer opens the
                // active list.
                device.Run("up");
                device.Run("up");
                device.Run("drawer nav_list");
                // Row 1's page is an HTML report, so the same menu slot offers Show on Map
                // instead.
                Assert.Contains("menu: Show on Map [action_custom_button]", device.Run("row grid 1"));
                screen = device.Run("menu action_custom_button");
                Assert.Contains("fragment MapFragment", screen);
                // The map centres on the volcano's coordinates at zoom 8 and opens its info
                // window.
                Assert.Contains("map camera 38.789,15.213 zoom 8", screen);
                Assert.Contains("info window \"Stromboli\"", screen);
            }
        }
    }
}
