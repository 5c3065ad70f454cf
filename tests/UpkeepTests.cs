using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Android.StandIn;
using BrilaVan.Marketing;
using com.brilavan.volcanoes;
using SQLite;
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
                var services = TestDevice.Services;
                if (dir == null)
                {
                    dir = TestDevice.NewDataDir();
                    Directory.CreateDirectory(Path.Combine(dir, "Documents"));
                    Host.DataDir = dir;
                    Host.AppDir = AppContext.BaseDirectory;
                    Host.Application = new Android.App.Application();
                    AssetsHelper.ApplicationContext = Host.Application;
                    Environment.SetEnvironmentVariable("HOME", dir);
                    using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                    {
                        store.Open(OpenFlags.ReadWrite);
                        store.Add(X509CertificateLoader.LoadCertificate(services.Certificate.Export(X509ContentType.Cert)));
                    }
                }
                Environment.SetEnvironmentVariable("HOME", dir);
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }
    }

    public class UpkeepTests
    {
        [Fact]
        public void AirportsUpdateAddsNewAirportsAndUpdatesKnownOnes()
        {
            var dir = DefaultContextApp.Use();
            AirportsRepository.EnsureDatabase();
            AirportsRepository.UpdateDatabase();
            using (var db = new SQLiteConnection(Path.Combine(dir, "Airports.db")))
            {
                Assert.Equal("Los Angeles International Airport", db.ExecuteScalar<string>("SELECT Name FROM Airport WHERE ICAO = ?", "KLAX"));
                Assert.Equal(83884000, db.ExecuteScalar<int>("SELECT Passengers2016 FROM Airport WHERE ICAO = ?", "EGLL"));
                Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Airport WHERE ICAO = ?", "EGLL"));
            }
        }

        [Fact]
        public void VolcanoesUpdateAddsOnlyTheVolcanoesTheDatabaseLacks()
        {
            var dir = DefaultContextApp.Use();
            AllVolcanoesRepository.UpdateDatabase();
            using (var db = new SQLiteConnection(Path.Combine(dir, "VolcanoesData.db")))
            {
                Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Volcano WHERE Name = ?", "Villarrica"));
                Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Volcano WHERE Name = ?", "Cotopaxi"));
                Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Volcano WHERE Name = ?", "Hekla"));
                Assert.Equal(37, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Volcano"));
            }
        }

        [Fact]
        public async Task TestNotificationReachesOnlyARegisteredTokenAndUnregisterDropsIt()
        {
            DefaultContextApp.Use();
            var token = "upkeep-" + Guid.NewGuid().ToString("N");
            TokenRegistrationHelper.Register(new List<string> { "en" }, token, "android");
            Assert.True(await TokenRegistrationHelper.SendTestNotification(token, "Sounds/ding.caf", false));
            Assert.Contains(TestDevice.Services.Requests, r => r.EndsWith("/api/alert/test/en/ding.caf/" + token));
            TokenRegistrationHelper.Unregister(token, "android");
            Assert.False(TestDevice.Services.Tokens.ContainsKey(token));
            Assert.False(await TokenRegistrationHelper.SendTestNotification(token, "Sounds/ding.caf", false));
        }

        [Fact]
        public void ComingSoonIsGivenWhenNewerWithoutImageOnRequestAndNotWhenItExpiresFirst()
        {
            DefaultContextApp.Use();
            var before = new DateTime(2026, 11, 1);
            var soon = SystemServiceHelper.GetComingSoonRest(HomeView.ApplicationId, before);
            Assert.Equal("Volcano webcams in the details screen.", soon.Message);
            Assert.NotEmpty(soon.Image);
            Assert.Null(SystemServiceHelper.GetComingSoonRest(HomeView.ApplicationId, before, true).Image);
            Assert.Null(SystemServiceHelper.GetComingSoonRest(HomeView.ApplicationId, new DateTime(2026, 12, 2)));
            Assert.NotNull(SystemServiceHelper.GetComingSoonRest(HomeView.ApplicationId, before, false, new DateTime(2027, 6, 1)));
            Assert.Null(SystemServiceHelper.GetComingSoonRest(HomeView.ApplicationId, before, false, new DateTime(2027, 7, 1)));
        }
    }
}
