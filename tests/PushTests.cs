/*
 * Sends two pushes to a device: one with an alert becomes a notification on a channel named after
 * its sound file, while one without an alert adds no notification and is reported as an error.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Volcanoes.Tests
{
    public class PushTests
    {
        [Fact]
        public void PushBecomesANotificationOnItsSoundsChannelAndOneWithoutAlertIsReported()
        {
            using (var device = TestDevice.Launch())
            {
                var screen = device.Run("push alert=\"Etna erupts\" sound=raw/sms_received1.wav");
                Assert.Contains("notification [my_notification_channel_sms_received1] \"Volcanoes\": Etna erupts", screen);
                screen = device.Run("push sound=raw/alert2.mp3");
                Assert.Single(Regex.Matches(screen, "^notification ", RegexOptions.Multiline));
                Assert.Contains("error reported", device.Records);
            }
        }
    }
}
