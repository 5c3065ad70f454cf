/*
 * Checks the Pro features preferences: their defaults and the buy button on a fresh device, the
 * switch to nautical miles, and that the ring count and radius reach the map's circles. A second
 * device, marked as owning the features before it starts, shows no buy button.
 */
using Xunit;

namespace Volcanoes.Tests
{
    public class ProFeaturesTests
    {
        [Fact]
        public void PreferencesShowDefaultsConvertTheRadiusAndTheRingCountReachesTheMap()
        {
            using (var device = TestDevice.Launch())
            {
                var screen = device.Run("drawer nav_pro");
                Assert.Contains("activity ProFeaturesAtivity", screen);
                Assert.Contains("pref nautical_miles \"Use nautical miles\" [ ]", screen);
                Assert.Contains("pref rings_count \"Number of distance rings\" value \"5\" of 1 | 2 | 3 | 4 | 5 | 6 | 7 | 8 | 9 | 10 ", screen);
                Assert.Contains("pref quakes_magnitude \"Minimum quake magnitude\" value \"2 and more\"", screen);
                Assert.Contains("pref rings_min_radius \"Distance ring radius\" value \"10 km\"", screen);
                Assert.Contains("pref btn_buy \"Buy Volcanoes Plus ($3.99)\"", screen);
                screen = device.Run("pref nautical_miles");
                Assert.Contains("pref rings_min_radius \"Distance ring radius\" value \"5 nmi\" of 5 | 10 | 20 | 50 | 100", screen);
                device.Run("pref rings_count 3");
                // Three rings at 5 nmi each: 5 × 1.852 = 9.26 km, doubled to 18.52 and tripled to
                // 27.78, each shown rounded to one decimal.
                Assert.Contains("circles 3 (radii km 9.3, 18.5, 27.8)", device.Run("up"));
                device.Run("drawer nav_pro");
                device.Run("pref rings_min_radius 20");
                Assert.Contains("circles 3 (radii km 20, 40, 60)", device.Run("up"));
            }
            // Launched unstarted so that ownership is marked before the app reads it.
            using (var device = TestDevice.Launch(start: false))
            {
                device.MarkOwnedForTest("volcanoes_pro_features");
                device.Start();
                var screen = device.Run("drawer nav_pro");
                Assert.Contains("pref rings_count", screen);
                Assert.DoesNotContain("pref btn_buy", screen);
            }
        }
    }
}
