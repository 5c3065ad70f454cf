/*
 * Tests the list screens opened from the drawer: the weekly list of active volcanoes, favourites,
 * and ash advisories. ServicesData builds a data folder that TestDevice.WithServicesData serves to
 * the app, so a test can force an empty feed. Purchases are checked both ways: without one a tap
 * asks to buy, and with a product marked owned before Start the advisory details open.
 */
using System;
using System.IO;
using Xunit;

namespace Volcanoes.Tests
{
    /// <summary>A copy of the replacement's data folder with one file's content replaced.</summary>
    static class ServicesData
    {
        /// <summary>
        /// The file argument is a path relative to the new folder, and the same relative layout is
        /// kept for every copied file.
        /// </summary>
        public static string With(string file, string json)
        {
            var from = Path.Combine(AppContext.BaseDirectory, "data");
            var dir = TestDevice.NewDataDir();
            foreach (var path in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(dir, Path.GetRelativePath(from, path));
                // Nested subfolders are created before each copy. CreateDirectory does nothing
                // when they already exist.
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(path, to);
            }
            // WriteAllText overwrites the copied file, or creates it if the source folder had no
            // file at that path.
            File.WriteAllText(Path.Combine(dir, file), json);
            return dir;
        }
    }

    public class ListTests
    {
        [Fact]
        public void ActiveListShowsTheWeeklyListAndATapOpensTheReport()
        {
            using (var device = TestDevice.Launch())
            {
                var screen = device.Run("drawer nav_list");
                Assert.Contains("title \"Active Volcanoes [12]\"", screen);
                // A row shows an icon for the alert colour, the name, the status with the region,
                // and the distance.
                Assert.Contains("row 0: [ImageView1] ImageView @drawable/RedIcon; [txtVolcanoName] TextView \"Etna\"; [txtRegion] TextView \"ONGOING, Sicily (Italy)\"; [txtDistance] TextView \"29  km\"", screen);
                // The rows run from 0 to 11, matching the count of 12 in the title.
                Assert.Contains("row 11: ", screen);
                Assert.DoesNotContain("row 12: ", screen);

                screen = device.Run("row grid 1");
                Assert.Contains("activity InfoActivity", screen);
                Assert.Contains("WebView html <p>Explosions from vents in the N and CS crater areas", screen);
            }
        }

        [Fact]
        public void ActiveListOpenedFirstWhereTheMapShowsNoVolcanoListsTheWeek()
        {
            using (var device = TestDevice.Launch(start: false))
            {
                // Started at this position, the map screen shows no weekly list, yet the drawer
                // still loads the full list without an error.
                Assert.DoesNotContain("Active This Week", device.Start(51.50, -0.12));
                var screen = device.Run("drawer nav_list");
                Assert.Contains("title \"Active Volcanoes [12]\"", screen);
                Assert.Contains("row 11: ", screen);
                Assert.DoesNotContain("dialog", screen);
            }
        }

        [Fact]
        public void ActiveListWithNoDataShowsTheErrorDialog()
        {
            TestDevice.WithServicesData(ServicesData.With("activity.json", "[]"), () =>
            {
                using (var device = TestDevice.Launch())
                {
                    device.Run("drawer nav_list");
                    // An empty feed brings up the error dialog and leaves the title without a
                    // count.
                    var screen = device.WaitFor("dialog \"Error\": Could not read the feed.");
                    Assert.Contains("title \"Active Volcanoes\"", screen);
                    Assert.DoesNotContain("row 0:", screen);
                }
            });
        }

        [Fact]
        public void FavouriteAddedOnDetailsIsListedAndRemovedAgain()
        {
            using (var device = TestDevice.Launch())
            {
                device.WaitFor("marker Etna");
                device.Run("map info Etna");
                var screen = device.Run("tap btnFavourite");
                // The button label switches to reflect the stored favourite.
                Assert.Contains("[btnFavourite] Button \"Remove from Favourites\"", screen);

                device.Run("up");
                screen = device.Run("drawer nav_favorites");
                // The favourites row shows the weekly status where the active list shows the
                // region.
                Assert.Contains("row 0: [imageView1] ImageView @drawable/RedIcon; [textView1] TextView \"Etna\"; [textView2] TextView \"Active this week\"; [textView3] TextView \"29  km\"", screen);

                device.Run("row gridView 0");
                screen = device.Run("tap btnFavourite");
                Assert.Contains("[btnFavourite] Button \"Add to Favourites\"", screen);
                device.Run("up");
                screen = device.Run("drawer nav_favorites");
                // Removing the favourite from the details screen leaves the favourites list empty.
                Assert.DoesNotContain("row 0:", screen);
            }
        }

        [Fact]
        public void AshAdvisoryTapAsksForThePurchase()
        {
            using (var device = TestDevice.Launch())
            {
                var screen = device.Run("drawer nav_vaac");
                // Each row's icon follows the advisory's aviation colour code.
                Assert.Contains("row 0: [imageView1] ImageView @drawable/OrangeIcon; [textView1] TextView \"Sakurajima\"; [textView2] TextView \"Tokyo\"", screen);
                Assert.Contains("[imageView1] ImageView @drawable/RedIcon; [textView1] TextView \"Etna\"; [textView2] TextView \"Toulouse\"", screen);

                screen = device.Run("row gridView 0");
                Assert.Contains("dialog \"Make a Purchase\": Ash advisory details are a paid feature.", screen);
                Assert.DoesNotContain("VaacDetailsActivity", screen);
                // Accepting the first dialog offers the whole pack as the next step.
                Assert.Contains("dialog \"Upgrade\": Would you like to unlock all features with the full pack for $4.99?", device.Run("dialog positive"));
            }
        }

        [Fact]
        public void AshAdvisoryOpensItsDetailsWhenBought()
        {
            using (var device = TestDevice.Launch(start: false))
            {
                // Ownership is marked before Start so that the app finds it when it starts.
                device.MarkOwnedForTest("volcanoes_ash");
                device.Start();
                device.Run("drawer nav_vaac");
                var screen = device.Run("row gridView 0");
                Assert.Contains("activity VaacDetailsActivity", screen);
                foreach (var text in new[] { "[txtVolcano] TextView \"Sakurajima\"", "[txtVaac] TextView \"Tokyo\"", "[txtAviationColorCode] TextView \"ORANGE\"", "[txtInfoSource] TextView \"HIMAWARI-9\"", "[txtEruptionDetails] TextView \"ERUPTED AT 1320Z, VA TO FL090\"", "[txtRmk] TextView \"VA EMISSIONS CONTINUING\"" })
                    Assert.Contains(text, screen);

                screen = device.Run("tap btnVaacPage");
                Assert.Contains("activity InfoActivity", screen);
                // The page button opens the advisory centre's list page inside InfoActivity.
                Assert.Contains("WebView url http://ds.data.jma.go.jp/svd/vaac/data/vaac_list.html", screen);
            }
        }
    }
}
