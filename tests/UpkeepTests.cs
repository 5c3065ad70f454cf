using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.StandIn;
using BrilaVan.Marketing;
using com.brilavan.volcanoes;
using SQLite;
using Volcanoes.Device;
using Xunit;

namespace Volcanoes.Tests
{
    /// <summary>
    /// The app's context in the test's own load context, set up as the host and HomeView do on a
    /// device; one data folder for the run, since the repositories keep their connections.
    /// </summary>
    static class DefaultContextApp
    {
        static readonly object gate = new object();
        static string dir;

        /// <summary>Returns the personal folder (the databases' folder).</summary>
        public static string Use()
        {
            lock (gate)
            {
                _ = TestDevice.Services;
                if (dir == null)
                {
                    dir = TestDevice.NewDataDir();
                    Directory.CreateDirectory(Path.Combine(dir, "Documents"));
                    Host.DataDir = dir;
                    Host.AppDir = AppContext.BaseDirectory;
                    Host.Application = new Android.App.Application();
                    AssetsHelper.ApplicationContext = Host.Application;
                }
                Environment.SetEnvironmentVariable("HOME", dir);
                // A device started since may have trusted another certificate of the same name.
                DeviceHost.Trust();
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }
    }

    public class UpkeepTests
    {
        /// <summary>Runs upkeep calls as a new process would: the app loaded afresh, as the device host loads it, on the same data folder.</summary>
        static void InNewProcess(string typeName, params string[] methods)
        {
            var context = new DeviceHost.DeviceLoadContext();
            var standIn = context.LoadFromAssemblyName(new AssemblyName("Android.StandIn"));
            var app = context.LoadFromAssemblyName(new AssemblyName("Volcanoes"));
            var device = standIn.GetType("Android.StandIn.Device", true);
            device.GetMethod("Boot").Invoke(null, new object[] { Path.GetDirectoryName(DefaultContextApp.Use()), AppContext.BaseDirectory });
            // As DefaultContextApp does: the repositories reach the assets through the application.
            app.GetType("Volcanoes.AssetsHelper").GetField("ApplicationContext").SetValue(null, standIn.GetType("Android.StandIn.Host").GetField("Application").GetValue(null));
            try
            {
                foreach (var method in methods)
                    app.GetType(typeName, true).GetMethod(method).Invoke(null, null);
            }
            finally { device.GetMethod("Stop").Invoke(null, null); }
        }

        /// <summary>Runs the action on a device set to German, which writes a decimal comma.</summary>
        static void InGerman(Action action)
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { action(); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void AirportsUpdateAddsNewAirportsAndUpdatesKnownOnes()
        {
            var dir = DefaultContextApp.Use();
            AirportsRepository.EnsureDatabase();
            // With the site down, the update gives up after trying each page again once.
            TestDevice.WithServicesDown(() => Assert.True(Task.Run(AirportsRepository.UpdateDatabase).Wait(TimeSpan.FromSeconds(60))));
            InGerman(AirportsRepository.UpdateDatabase);
            using (var db = new SQLiteConnection(Path.Combine(dir, "Airports.db")))
            {
                Assert.Equal("Los Angeles International Airport", db.ExecuteScalar<string>("SELECT Name FROM Airport WHERE ICAO = ?", "KLAX"));
                Assert.Equal(33.9425, db.ExecuteScalar<double>("SELECT Latitude FROM Airport WHERE ICAO = ?", "KLAX"), 3);
                Assert.Equal(83884000, db.ExecuteScalar<int>("SELECT Passengers2016 FROM Airport WHERE ICAO = ?", "EGLL"));
                Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Airport WHERE ICAO = ?", "EGLL"));
            }
        }

        [Fact]
        public void VolcanoesUpdateAddsOnlyTheVolcanoesTheDatabaseLacks()
        {
            var dir = DefaultContextApp.Use();
            // As on a phone in use: the second opening of the user database stores its version, and
            // from then on the volcano database is kept between starts instead of copied again.
            InNewProcess("Volcanoes.UserRepository", "EnsureDatabase", "EnsureDatabase");
            InGerman(() => InNewProcess("Volcanoes.AllVolcanoesRepository", "UpdateDatabase"));
            using (var db = new SQLiteConnection(Path.Combine(dir, "VolcanoesData.db")))
            {
                Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Volcano WHERE Name = ?", "Villarrica"));
                // South and west of the page's unsigned numbers, read with their decimal dot.
                Assert.Equal(-39.42, db.ExecuteScalar<double>("SELECT Latitude FROM Volcano WHERE Name = ?", "Villarrica"), 3);
                Assert.Equal(-71.93, db.ExecuteScalar<double>("SELECT Longitude FROM Volcano WHERE Name = ?", "Villarrica"), 3);
                Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Volcano WHERE Name = ?", "Cotopaxi"));
                Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Volcano WHERE Name = ?", "Hekla"));
                Assert.Equal(37, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Volcano"));
            }

            // A later run adds a volcano the database lacks again after the last one.
            using (var db = new SQLiteConnection(Path.Combine(dir, "VolcanoesData.db")))
                db.Execute("DELETE FROM Volcano WHERE Name = ?", "Villarrica");
            InNewProcess("Volcanoes.AllVolcanoesRepository", "UpdateDatabase");
            using (var db = new SQLiteConnection(Path.Combine(dir, "VolcanoesData.db")))
                Assert.Equal(db.ExecuteScalar<int>("SELECT MAX(Id) FROM Volcano"), db.ExecuteScalar<int>("SELECT Id FROM Volcano WHERE Name = ?", "Villarrica"));
        }

        [Fact]
        public async Task TestNotificationAsksForTheSoundWithoutItsFolderAndUnregisterIsSent()
        {
            DefaultContextApp.Use();
            var token = "upkeep-" + Guid.NewGuid().ToString("N");
            TokenRegistrationHelper.Register(new List<string> { "en" }, token, "android");
            SpinWait.SpinUntil(() => TestDevice.Services.Tokens.ContainsKey(token), 10000);
            Assert.True(await TokenRegistrationHelper.SendTestNotification(token, "Sounds/ding.caf", false));
            Assert.Contains(TestDevice.Services.Requests, r => r.EndsWith("/api/alert/test/en/ding.caf/" + token));
            TokenRegistrationHelper.Unregister(token, "android");
            Assert.True(SpinWait.SpinUntil(() => TestDevice.Services.Requests.Any(r => r == "POST https://eruption-alerts.example/api/alert/unregister"), 10000));
        }

        [Fact]
        public void ComingSoonAsksWithItsDatesAndReadsTheMessageAndImage()
        {
            DefaultContextApp.Use();
            var soon = SystemServiceHelper.GetComingSoonRest(HomeView.ApplicationId, new DateTime(2026, 11, 1), false, new DateTime(2027, 6, 1));
            Assert.Contains(TestDevice.Services.Requests, r => r.EndsWith("/api/soon/" + HomeView.ApplicationId + "?lastDisplayedDate=2026-11-01T00:00:00&noImage=False&expiresAfterDate=2027-06-01T00:00:00"));
            Assert.Equal("Volcano webcams in the details screen.", soon.Message);
            Assert.NotEmpty(soon.Image);
        }
    }
}
