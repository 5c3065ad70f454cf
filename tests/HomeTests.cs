/*
 * Checks two start-up jobs across restarts of devices that share one data directory. The first is
 * the nag message: it appears when the preferences hold a last-checked date, and it does not
 * appear on the next start. The second is the push token: it is written to a firebase_token file
 * and registered with the services once they can be reached.
 */
using System.IO;
using Xunit;

namespace Volcanoes.Tests
{
    public class HomeTests
    {
        [Fact]
        public void NagMessageShowsOnceOpensItsLinkAndThePushTokenIsRegisteredOnceOnline()
        {
            var dir = TestDevice.NewDataDir();
            Directory.CreateDirectory(Path.Combine(dir, "shared_prefs"));
            // Seeding this preference before the first launch is what makes that start show the
            // nag message.
            File.WriteAllText(Path.Combine(dir, "shared_prefs", "Volcanoes.json"), "{\"Last Checked Nag Message Date\": \"01 Nov 2026\"}");
            using (var device = TestDevice.Launch(dir))
            {
                var screen = device.WaitFor("dialog \"\": Please take a moment to rate it in the store.");
                Assert.Contains("buttons: positive \"OK\" | negative \"Cancel\"", screen);
                screen = device.Run("dialog positive");
                Assert.Contains("intent sent: android.intent.action.VIEW https://play.google.com/store/apps/details?id=com.brilavan.volcanoes", screen);
                // The token is read from the file that the start-up wrote, so its registration can
                // be looked up by that key.
                var token = File.ReadAllText(Path.Combine(dir, "firebase_token")).Trim();
                Assert.Equal("android", TestDevice.Services.Tokens[token].Platform);
            }
            using (var device = TestDevice.Launch(dir))
            {
                var screen = device.WaitFor("marker Etna");
                // A second start on the same directory shows no dialog at all, so the shown state
                // was stored.
                Assert.DoesNotContain("dialog \"", screen);
            }

            // A first start offline registers nothing; the next start online registers the token.
            var offline = TestDevice.NewDataDir();
            TestDevice.WithServicesDown(() => TestDevice.Launch(offline).Dispose());
            TestDevice.Launch(offline).Dispose();
            Assert.True(TestDevice.Services.Tokens.ContainsKey(File.ReadAllText(Path.Combine(offline, "firebase_token")).Trim()));
        }
    }
}
