/*
 * Covers the user's places: naming a place by reverse geocoding, adding and deleting places in
 * edit mode, the purchase gate on per-place alerts, and syncing each place's settings to the alert
 * server under the device's push token. Synced polls the JSON the server holds for a token, so a
 * test moves on only once the server has caught up or the wait times out. View ids such as
 * locationsGridViw are used exactly as the app names them.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Volcanoes.Device;
using Xunit;

namespace Volcanoes.Tests
{
    public class LocationsTests
    {
        /// <summary>
        /// This is the expected first row once Naples is added, matched as part of the screen text.
        /// </summary>
        const string Naples = "row 0: [LocationTitle] TextView \"Naples, Metropolitan City of Naples, Italy\"";

        /// <summary>
        /// Opens the add-location search, searches for Naples and taps the first result. It returns
        /// the screen that tap leaves.
        /// </summary>
        static string AddNaples(DeviceHost device)
        {
            device.Run("menu action_addLocation");
            device.Run("search Naples");
            return device.Run("row grid 0");
        }

        [Fact]
        public async System.Threading.Tasks.Task APlaceWithoutANameGetsTheReverseGeocodedAddress()
        {
            DefaultContextApp.Use();
            var place = new Volcanoes.DataContracts.Location { Latitude = 40.84, Longitude = 14.25 };
            // The place arrives without a name, so AddLocation fills Name from the
            // reverse-geocoded address and reports success.
            Assert.True(await Volcanoes.Shared.Android.Helpers.LocationHelper.AddLocation(place));
            Assert.Equal("Naples, Metropolitan City of Naples, Italy", place.Name);
        }

        [Fact]
        public void PlacesAreAddedOnceDeletedAndAskToBuyWithoutThePurchase()
        {
            using (var device = TestDevice.Launch())
            {
                device.Run("drawer nav_followers");
                device.Run("menu action_editLocation");
                Assert.Contains(Naples, AddNaples(device));
                var screen = AddNaples(device);
                Assert.Contains(Naples, screen);
                // Adding the same place a second time still leaves a single row.
                Assert.DoesNotContain("row 1:", screen);
                // In edit mode, tapping a row's selection view deletes that place.
                screen = device.Run("row locationsGridViw 0 LocationSelectedView");
                Assert.DoesNotContain("row 0:", screen);

                AddNaples(device);
                device.Run("menu action_doneChanges");
                screen = device.Run("row locationsGridViw 0");
                // After leaving edit mode, tapping a place without the alerts purchase asks to buy
                // instead of opening the editor.
                Assert.Contains("Alerts for your locations are a premium feature. Would you like to buy them ($3.99)?", screen);
                Assert.DoesNotContain("activity LocationEditAtivity", screen);
            }
        }

        [Fact]
        public void OwnedLocationAlertsEditEveryValueAndSyncItToTheAlertServer()
        {
            using (var device = TestDevice.Launch(start: false))
            {
                device.MarkOwnedForTest("volcanoes_location_alerts");
                device.Start();
                // Start writes the token file. The server stores each device's places under this
                // token.
                var token = File.ReadAllText(Path.Combine(device.DataDir, "firebase_token")).Trim();
                device.Run("drawer nav_followers");
                device.Run("menu action_editLocation");
                AddNaples(device);
                device.Run("menu action_doneChanges");
                Assert.Contains("activity LocationEditAtivity", device.Run("row locationsGridViw 0"));
                // A newly added place reaches the server with the default distance of 100 km.
                Synced(device, token, "\"Name\":\"Naples, Metropolitan City of Naples, Italy\"", "\"Distance\":100");

                device.Run("tap AshAlertCheck");
                device.Run("tap AlerLevelLayout");
                // Level row 1 is stored as AlertLevel 1 and shown as "All alerts".
                device.Run("row CurrentItemGrid 1 rowLayout");
                device.Run("back");
                device.Run("tap AlerSoundLayout");
                // Row 2 is Siren, stored as raw/alert1.mp3. Picking it plays a preview and then
                // releases the player.
                var screen = device.Run("row CurrentItemGrid 2 rowLayout");
                Assert.Contains("recorded: sound played", screen);
                Assert.Contains("recorded: player released", screen);
                // Vibration is not offered among the sounds here.
                Assert.DoesNotContain("\"Vibration\"", screen);
                device.Run("back");
                device.Run("tap DistanceLayout");
                // A decimal is rounded to whole km; a lone minus sign is no number and changes nothing.
                device.Run("type DistanceCustomValueText 75.4");
                device.Run("type DistanceCustomValueText -");
                screen = device.Run("back");
                Assert.Contains("[AlerLevelValueLabel] TextView \"All alerts\"", screen);
                Assert.Contains("[AlerSoundValueLabel] TextView \"Siren\"", screen);
                Assert.Contains("[DistanceValueLabel] TextView \"75 km from\"", screen);
                // Every edit made on the screens above ends up in the one stored record.
                Synced(device, token, "\"AshAlert\":true", "\"AlertLevel\":1", "\"Sound\":\"raw/alert1.mp3\"", "\"Distance\":75");

                device.Run("type NameEditText Home");
                // Renaming the place changes both the title and the synced name.
                Assert.Contains("[LocationTitle] TextView \"Home\"", device.Run("back"));
                Synced(device, token, "\"Name\":\"Home\"");
            }
        }

        [Fact]
        public void APlaceAddedWhileTheAlertServerIsDownIsKeptUnsentAndSentWhenItIsBack()
        {
            using (var device = TestDevice.Launch())
            {
                var token = File.ReadAllText(Path.Combine(device.DataDir, "firebase_token")).Trim();
                device.Run("drawer nav_followers");
                device.Run("menu action_editLocation");
                device.Run("menu action_addLocation");
                device.Run("search Naples");
                TestDevice.WithServicesDown(() =>
                {
                    device.Run("row grid 0");
                    // As the next start reads it: the place is stored as not sent yet.
                    Assert.True(TestDevice.Prefs(device.DataDir).GetProperty("LocationsHasChanges").GetBoolean());
                    // The sync timer ticks every second, so it tries and fails while the server is down.
                    Thread.Sleep(2500);
                });
                // Once the server is back, a later timer tick sends the place that was kept
                // unsent.
                Synced(device, token, "\"Name\":\"Naples, Metropolitan City of Naples, Italy\"");
            }
        }

        /// <summary>Waits until the alert server holds the token's places with every part, then asserts them.</summary>
        static void Synced(DeviceHost device, string token, params string[] parts)
        {
            // WaitFor polls the predicate. A timeout is swallowed so that the asserts below name
            // the missing part and print the stored JSON.
            try { device.WaitFor(_ => parts.All((TestDevice.Services.LocationsJson(token) ?? "").Contains)); }
            catch (System.TimeoutException) { }
            // A token with no stored places reads as empty text, so every part fails its own
            // assert.
            var json = TestDevice.Services.LocationsJson(token) ?? "";
            foreach (var part in parts) Assert.True(json.Contains(part), part + " not in " + json);
        }
    }
}
