/*
 * Calls the shared helpers directly, without a running screen, to pin down their rules. These
 * cover how the Android settings store splits a long encrypted value, how alert levels and alert
 * sounds map to list indices, and how distances convert between kilometres, statute miles and
 * nautical miles. Tests that read preferences or the sound list first bind the default application
 * context with DefaultContextApp.Use. Checks that depend on the region run inside InCulture, which
 * puts the previous culture back afterwards.
 */
using System;
using System.Globalization;
using System.Text.Json;
using Android.StandIn;
using BrilaVan.Utils;
using com.brilavan.utils;
using Volcanoes.DataContracts;
using Volcanoes.Shared.Android;
using Volcanoes.Shared.iOS;
using Xunit;

namespace Volcanoes.Tests
{
    public class HelperRulesTests
    {
        /// <summary>
        /// Parses the settings file under the host's data directory again on each call, so every
        /// read sees what is stored at that moment.
        /// </summary>
        static JsonElement Prefs() => TestDevice.Prefs(Host.DataDir);

        [Fact]
        public void EncryptedValueLongerThan245SplitsAndJoinsAndAShorterOneClearsTheTail()
        {
            DefaultContextApp.Use();
            var settings = new DroidSettingService();
            // The value is 300 characters, 55 past the 245-character limit, so it has to be split.
            var value = new string('a', 245) + new string('b', 55);
            settings.SetSetting<string>("rule_secret", value, true);
            // The part past the limit is stored under a second key ending in "_tail".
            Assert.True(Prefs().TryGetProperty("DroidKeyChain_rule_secret_tail", out _));
            // The stored text is encrypted, so the run of b's never appears in the raw file.
            Assert.DoesNotContain("bbbb", Prefs().GetRawText());
            Assert.Equal(value, settings.GetSetting<string>("rule_secret", true));

            // A value under the limit fits in one key, and the old tail key is removed.
            settings.SetSetting<string>("rule_secret", "short", true);
            Assert.Equal("short", settings.GetSetting<string>("rule_secret", true));
            Assert.False(Prefs().TryGetProperty("DroidKeyChain_rule_secret_tail", out _));
        }

        [Fact]
        public void AlertLevelIndicesGoBothWaysAndOutOfRangeFallsBackToRed()
        {
            Assert.Equal(AlertLevel.NoAlerts, AlertLevelHelper.AlertLevelByIndex(0));
            Assert.Equal(AlertLevel.Red, AlertLevelHelper.AlertLevelByIndex(4));
            foreach (var level in AlertLevelHelper.AlertLevels)
                Assert.Equal(level, AlertLevelHelper.AlertLevelByIndex(AlertLevelHelper.AlertLevelIndex(level)));
            // An index past either end of the five levels gives Red rather than an error.
            Assert.Equal(AlertLevel.Red, AlertLevelHelper.AlertLevelByIndex(5));
            Assert.Equal(AlertLevel.Red, AlertLevelHelper.AlertLevelByIndex(-1));
            // A level that is not in the list has no index and reports -1.
            Assert.Equal(-1, AlertLevelHelper.AlertLevelIndex((AlertLevel)9));
        }

        /// <summary>The only call of SetVibration in the test's own load context, so the list starts whole.</summary>
        [Fact]
        public void AlertSoundIndicesGoBothWaysAndShiftWhenVibrationIsRemoved()
        {
            DefaultContextApp.Use();
            Assert.Equal(1, AlertSoundHelper.AlertSoundIndex("Vibration"));
            // The filename lookup ignores case, while the file it returns is the lower-case
            // resource path.
            Assert.Equal(3, AlertSoundHelper.AlertSoundIndexByFilename("RAW/ALERT1.MP3"));
            Assert.Equal("raw/alert1.mp3", AlertSoundHelper.AlertSoundFile(3));
            // A missing filename names the "None" sound, and its entry at index 0 has no file.
            Assert.Equal("None", AlertSoundHelper.AlertSoundByFilename(null));
            Assert.Null(AlertSoundHelper.AlertSoundFile(0));

            // Removing Vibration moves every later sound down by one. The alert1 file goes from
            // index 3 to 2, and Tri-tone takes index 1.
            AlertSoundHelper.SetVibration(Host.Application);
            Assert.Equal(-1, AlertSoundHelper.AlertSoundIndex("Vibration"));
            Assert.Equal("Tri-tone", AlertSoundHelper.AlertSoundByIndex(1));
            Assert.Equal(2, AlertSoundHelper.AlertSoundIndexByFilename("raw/alert1.mp3"));
            Assert.Equal("raw/alert1.mp3", AlertSoundHelper.AlertSoundFile(2));
            // Index 6 is past the end of the shortened list, so the lookup gives null.
            Assert.Null(AlertSoundHelper.AlertSoundByIndex(6));
        }

        /// <summary>The culture's region picks kilometres or statute miles.</summary>
        static void InCulture(string name, Action check)
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo(name);
                // ClearCachedData drops the cached current region, so the unit choice sees the
                // culture just set. The finally block does the same after restoring the old
                // culture.
                CultureInfo.CurrentCulture.ClearCachedData();
                check();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentCulture.ClearCachedData();
            }
        }

        [Fact]
        public void DistancesConvertBothWaysAndThePresetsRoundTrip()
        {
            // London to Paris is about 344 km along the great circle, hence the 340 to 348 window.
            Assert.InRange(DistanceHelper.GetDistanceHaversineKm(51.5074, -0.1278, 48.8566, 2.3522), 340, 348);
            double value = 0;
            // With the nautical setting, 18.52 km ÷ 1.852 = 10 nmi.
            DistanceHelper.CurrentMeasurementUnit(true, 18.52, ref value);
            Assert.Equal(10, value, 6);
            Assert.Equal(18.52, DistanceHelper.DistanceInKmFromCurrentMeasurementUnits(true, 10), 6);
            InCulture("en-US", () =>
            {
                // In a US culture the other unit is the statute mile: 16.09344 km ÷ 1.609344 = 10
                // mi.
                DistanceHelper.CurrentMeasurementUnit(false, 16.09344, ref value);
                Assert.Equal(10, value, 6);
                Assert.Equal(16.09344, DistanceHelper.DistanceInKmFromCurrentMeasurementUnits(false, 10), 6);
            });
            foreach (var culture in new[] { "fr-FR", "en-US" })
                InCulture(culture, () =>
                {
                    foreach (var nautical in new[] { true, false })
                    {
                        var presets = DistanceHelper.Distances(nautical);
                        // The last preset is the AllDistances marker, not a real distance.
                        Assert.Equal(DistanceHelper.AllDistances, presets[presets.Count - 1]);
                        // Presets are held in kilometres. Writing each one back through
                        // DistanceText and keeping the number before the space must give the same
                        // round figures in every unit and region.
                        var shown = presets.GetRange(0, presets.Count - 1).ConvertAll(km => int.Parse(DistanceHelper.DistanceText(km, nautical, "").Split(' ')[0]));
                        Assert.Equal(new[] { 10, 25, 50, 100, 250, 500 }, shown);
                    }
                });
        }

        [Fact]
        public void DistanceTextUsesTheUnitOfTheSettingAndRegion()
        {
            InCulture("fr-FR", () =>
            {
                Assert.Equal("100 km and less", DistanceHelper.DistanceText(100, false, " and less"));
                // 100 ÷ 1.852 = 53.996, which rounds to 54.
                Assert.Equal("54 nmi", DistanceHelper.DistanceText(100, true, ""));
                Assert.Equal("All Distances", DistanceHelper.DistanceText(DistanceHelper.AllDistances, false, ""));
            });
            // 100 ÷ 1.609344 = 62.14, which rounds to 62.
            InCulture("en-US", () => Assert.Equal("62 mi", DistanceHelper.DistanceText(100, false, "")));
        }
    }
}
