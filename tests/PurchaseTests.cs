/*
 * Checks that the locked SO2 records ask to buy the Pro features and stay locked when the offered
 * store purchase is not completed. They open once ownership is marked, and also on a later start
 * of the same data folder without marking. The test then checks how that ownership is stored in
 * the app's preferences file.
 */
using Xunit;

namespace Volcanoes.Tests
{
    public class PurchaseTests
    {
        const string Prompt = "dialog \"Buy Volcanoes Plus\": SO2 records need the Pro features. Would you like to buy them ($3.99)?";

        /// <summary>
        /// Opens the SO2 screen, waits for its first region row and taps it, returning the screen
        /// after the tap.
        /// </summary>
        static string TapFirstRegion(Device.DeviceHost device)
        {
            device.Run("drawer nav_so2");
            device.WaitFor("row 0:");
            return device.Run("row gridview 0");
        }

        [Fact]
        public void LockedScreenAsksToBuyStaysLockedUnpaidAndOpensOnceOwnedAlsoAfterRestart()
        {
            var dir = TestDevice.NewDataDir();
            using (var device = TestDevice.Launch(dir))
            {
                Assert.Contains(Prompt, TapFirstRegion(device));
                var screen = device.Run("dialog positive");
                Assert.Contains("dialog \"Upgrade\": Would you like to upgrade to the Pro pack with all Pro features for $7.99?", screen);
                screen = device.Run("dialog positive");
                Assert.Contains("store: purchase of volcanoes_pro_pack not completed", screen);
                screen = device.Run("row gridview 0");
                Assert.Contains(Prompt, screen);
                Assert.DoesNotContain("activity SO2DetailActivity", screen);
            }
            using (var device = TestDevice.Launch(dir, start: false))
            {
                device.MarkOwnedForTest("volcanoes_pro_features");
                device.Start();
                Assert.Contains("activity SO2DetailActivity title \"Kamchatka\"", TapFirstRegion(device));
            }
            // A plain launch on the same folder still opens the records, so ownership was kept in
            // the data folder.
            using (var device = TestDevice.Launch(dir))
            {
                Assert.Contains("activity SO2DetailActivity title \"Kamchatka\"", TapFirstRegion(device));
            }
            var prefs = TestDevice.Prefs(dir);
            var stored = prefs.GetProperty("DroidKeyChain_volcanoes_pro_features").GetString();
            // Hex of the wrapped value, not of the plain "True" (54727565).
            Assert.Matches("^([0-9a-f]{2})+$", stored);
            // The ownership is stored only under the DroidKeyChain_ key, not under the product id
            // itself.
            Assert.False(prefs.TryGetProperty("volcanoes_pro_features", out _));
            Assert.DoesNotContain("54727565", stored);
        }
    }
}
