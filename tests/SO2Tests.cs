/*
 * Checks the SO2 screens on devices marked as owning the Pro features: the region list and its
 * refresh, a region's records with their images, selection and playback, and how failed or empty
 * service answers are shown. The helpers count the services replacement's requests by path and
 * read the selected record row from the screen text.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Volcanoes.Tests
{
    public class SO2Tests
    {
        /// <summary>
        /// Counts every request made so far in the whole run whose path ends with the given one, so
        /// tests compare counts before and after a step.
        /// </summary>
        static int Requests(string path) => TestDevice.Services.Requests.Count(r => r.EndsWith(path));

        /// <summary>
        /// Returns the number of the row drawn with the #d3d3d3 background, or an empty string when
        /// no row has it.
        /// </summary>
        static string SelectedRow(string screen) => Regex.Match(screen, @"row (\d+): \[mainLayout\] LinearLayout bg color #d3d3d3").Groups[1].Value;

        [Fact]
        public void RegionsRefreshAndOwnedRecordsShowTheirImagesAndPlay()
        {
            using (var device = TestDevice.Launch(start: false))
            {
                device.MarkOwnedForTest("volcanoes_pro_features");
                device.Start();
                var screen = device.Run("drawer nav_so2");
                Assert.Matches("row 0: .*bg fill circle #ff3c00.*\"Kamchatka\"; \\[timeTextView\\] TextView \"\\d\\d \\w+ \\d{4} \\d\\d:\\d\\d\"; \\[detectedSO2TextView\\] TextView \"SO2 detected in the past week\"", screen);
                Assert.Contains("\"Iceland\"", screen);
                Assert.Contains("\"No SO2 detected in the past week\"", screen);
                var loads = Requests("/api/so2/regions");
                device.Run("refresh refresher");
                // Pull to refresh loads the regions exactly once more.
                Assert.Equal(loads + 1, Requests("/api/so2/regions"));

                screen = device.Run("row gridview 0");
                Assert.Contains("activity SO2DetailActivity title \"Kamchatka\"", screen);
                Assert.Contains("[ImageView1] ImageView bitmap png", screen);
                Assert.Contains("row 3:", screen);
                Assert.Equal("0", SelectedRow(screen));
                screen = device.Run("row SO2RecordTable 2");
                Assert.Equal("2", SelectedRow(screen));
                // Selecting row 2 asked for the image of record 103 once.
                Assert.Equal(1, Requests("/api/so2/records/103/image"));

                // Play moves the selection from the last row back to the first, 3, 2 then 1, and
                // each step is waited for in turn.
                device.Run("menu SO2RecordsPlay");
                device.WaitFor(s => SelectedRow(s) == "3");
                device.WaitFor(s => SelectedRow(s) == "2");
                device.WaitFor(s => SelectedRow(s) == "1");
                // Each frame asks for its image after it is selected.
                device.WaitFor(s => Requests("/api/so2/records/104/image") >= 1 && Requests("/api/so2/records/102/image") >= 1);
            }
        }

        [Fact]
        public void AFailedImageKeepsTheFrameAndFailedRecordsShowTheDialogAndNothingPlays()
        {
            using (var device = TestDevice.Launch(start: false))
            {
                device.MarkOwnedForTest("volcanoes_pro_features");
                device.Start();
                device.Run("drawer nav_so2");
                device.Run("row gridview 0");
                TestDevice.WithServicesDown(() =>
                {
                    var screen = device.Run("row SO2RecordTable 2");
                    Assert.Equal("2", SelectedRow(screen));
                    // With the services down, the row is still selected and the image view still
                    // holds a bitmap, with no exception shown.
                    Assert.Contains("[ImageView1] ImageView bitmap png", screen);
                    Assert.DoesNotContain("exception:", screen);

                    device.Run("back");
                    screen = device.Run("row gridview 1");
                    Assert.Contains("activity SO2DetailActivity title \"Japan\"", screen);
                    Assert.Contains("Could not load the SO2 records for this region.", screen);
                    // The records failed to load, so the dialog shows and no record rows are
                    // drawn.
                    Assert.DoesNotContain("row 0:", screen);
                    device.Run("dialog negative");
                    screen = device.Run("menu SO2RecordsPlay");
                    Assert.DoesNotContain("exception:", screen);
                });
            }
        }

        [Fact]
        public void EmptyRegionsAnswerShowsTheErrorDialog()
        {
            var data = TestDevice.NewDataDir();
            // A regions answer that is an empty JSON array, served by a second replacement from
            // this folder.
            File.WriteAllText(Path.Combine(data, "so2.json"), "[]");
            using (var device = TestDevice.Launch())
            {
                TestDevice.WithServicesData(data, () =>
                {
                    var screen = device.Run("drawer nav_so2");
                    Assert.Contains("Could not download the data. Please try again later.", screen);
                    Assert.DoesNotContain("row 0:", screen);
                });
            }
        }
    }
}
