/*
 * Exercises the drawer's information pages and where each button sends the user. The Stay in Touch
 * buttons are checked through the intents the device records, and FAQ and About through the
 * rendered view text. More Apps reads its list from the services' apps data, so one test swaps
 * that file for an empty array to reach the empty-list message.
 */
using Xunit;

namespace Volcanoes.Tests
{
    public class InfoPagesTests
    {
        [Fact]
        public void StayInTouchSendsRateFeedbackFacebookAndTwitter()
        {
            using (var device = TestDevice.Launch())
            {
                device.Run("drawer nav_stay");
                Assert.Contains("intent sent: android.intent.action.VIEW market://details?id=com.brilavan.volcanoes", device.Run("tap btnRate"));
                var screen = device.Run("tap btnFeedback");
                // Feedback goes through a chooser wrapping a SEND intent. The pattern requires the
                // app version in the subject and the device name and push token in the body.
                Assert.Matches("intent sent: android.intent.action.CHOOSER INTENT=\\{android.intent.action.SEND .*SUBJECT=[^=]*1\\.6\\.0[^=]* TEXT=StandIn Device.*Token: fcm-", screen);
                Assert.Contains("intent sent: android.intent.action.VIEW http://www.facebook.com/", device.Run("tap btnFacebook"));
                screen = device.Run("tap btnTwitter");
                Assert.Contains("intent sent: android.intent.action.VIEW http://www.twitter.com/brilavan", screen);
                // Twitter opens at its web address, with no attempt to use the app's own scheme.
                Assert.DoesNotContain("twitter://", screen);
            }
        }

        [Fact]
        public void FaqShowsTheFaqPage()
        {
            using (var device = TestDevice.Launch())
            {
                var screen = device.Run("drawer nav_faq");
                Assert.Contains("title \"FAQ\"", screen);
                // The FAQ page is chosen by language, English here.
                Assert.Contains("[webView1] WebView url https://help.example/faq/faq-en.html", screen);
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndMoreAppsOpenTheStore()
        {
            using (var device = TestDevice.Launch())
            {
                Assert.Contains("[aboutVersion] TextView \"Version 1.6.0 (160)\"", device.Run("drawer nav_about"));
                device.Run("tap btnMoreApps");
                // The list fills in after the screen opens, so the test waits until a second row
                // exists.
                var screen = device.WaitFor("row 1:");
                Assert.Contains("row 0: [imageView1] ImageView bitmap png", screen);
                Assert.Contains("[textView1] TextView \"Quake Watch\"; [textView2] TextView \"Recent earthquakes near your places, with push alerts.\"", screen);
                Assert.Contains("TextView \"Tide Times\"", screen);
                // Tapping a row opens that app's page in the store.
                Assert.Contains("intent sent: android.intent.action.VIEW https://play.google.com/store/apps/details?id=example.quakewatch", device.Run("row gridView 0"));
            }
        }

        [Fact]
        public void MoreAppsWithNoAppsShowsTheNoAppsDialog()
        {
            // The folder built here has an empty apps.json, and the services read from it only
            // while the callback runs.
            TestDevice.WithServicesData(ServicesData.With("apps.json", "[]"), () =>
            {
                using (var device = TestDevice.Launch())
                {
                    device.Run("drawer nav_about");
                    device.Run("tap btnMoreApps");
                    var screen = device.WaitFor("There are no other apps to show.");
                    Assert.DoesNotContain("row 0:", screen);
                }
            });
        }
    }
}
