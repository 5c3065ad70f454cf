/*
 * Checks the map's pure rules directly: coordinate formatting, the Google Maps web service URLs,
 * and how the ash advisory and active volcano repositories match a point to an entry. The
 * repositories and the URL language are static, so each test saves them, substitutes its own
 * values, and restores them in a finally block for the tests that follow.
 */
using System;
using System.Collections.Generic;
using BrilaVan.Utils;
using Volcanoes.Shared;
using Xunit;

namespace Volcanoes.Tests
{
    public class MapRulesTests
    {
        [Theory]
        [InlineData(-33.5, GeoAngle.CoordType.Latitude, "33°30'00.000\"S")]
        [InlineData(15.25, GeoAngle.CoordType.Latitude, "15°15'00.000\"N")]
        [InlineData(-90.75, GeoAngle.CoordType.Longitude, "90°45'00.000\"W")]
        [InlineData(190.25, GeoAngle.CoordType.Longitude, "169°45'00.000\"W")]
        [InlineData(-540.5, GeoAngle.CoordType.Longitude, "179°30'00.000\"E")]
        public void GeoAngleWritesDegreesMinutesSecondsWithTheHemisphere(double angle, GeoAngle.CoordType type, string expected)
        {
            Assert.Equal(expected, GeoAngle.FromDouble(angle).ToString(type));
        }

        [Fact]
        public void GoogleMapsUrlFactoryBuildsEachUrlInTheAppLanguage()
        {
            var saved = GeoNamesHelper.CurrentLanguage;
            try
            {
                GeoNamesHelper.CurrentLanguage = "de";
                // Geocoding, reverse geocoding and place search each carry their own key and the
                // current language.
                Assert.Equal("https://maps.googleapis.com/maps/api/geocode/json?address=Etna&key=YOUR_GEOCODING_API_KEY&language=de", GoogleMapsUrlFactory.GetUrl(UrlType.Geocoding, "Etna"));
                Assert.Equal("https://maps.googleapis.com/maps/api/geocode/json?latlng=37.5,15.09&key=YOUR_GEOCODING_API_KEY&language=de", GoogleMapsUrlFactory.GetUrl(UrlType.ReverseGeocoding, "37.5", "15.09"));
                Assert.Equal("https://maps.googleapis.com/maps/api/place/textsearch/json?query=Etna&types=point_of_interest&key=YOUR_PLACES_API_KEY&language=de", GoogleMapsUrlFactory.GetUrl(UrlType.Places, "Etna"));
                // The elevation and time zone URLs carry no language parameter.
                Assert.Equal("https://maps.googleapis.com/maps/api/elevation/json?locations=37.5,15.09&key=N/A", GoogleMapsUrlFactory.GetUrl(UrlType.Elevation, "37.5", "15.09"));
                Assert.Equal("https://maps.googleapis.com/maps/api/timezone/json?location=37.5,15.09&timestamp=0&key=N/A", GoogleMapsUrlFactory.GetUrl(UrlType.TimeZone, "37.5", "15.09", "0"));
                // The map type has no URL, so it gives an empty string.
                Assert.Equal(string.Empty, GoogleMapsUrlFactory.GetUrl(UrlType.Map, "x"));

                // zh-Hans is cut to "zh", while a language that is not handled and no language at
                // all both fall back to "en".
                foreach (var (language, sent) in new[] { ("zh-Hans", "zh"), ("pt", "en"), (null, "en") })
                {
                    GeoNamesHelper.CurrentLanguage = language;
                    Assert.EndsWith("&language=" + sent, GoogleMapsUrlFactory.GetUrl(UrlType.Geocoding, "Etna"));
                }
            }
            finally
            {
                GeoNamesHelper.CurrentLanguage = saved;
            }
        }

        /// <summary>
        /// Builds an advisory received the given number of hours before now, so its age orders it
        /// against the others.
        /// </summary>
        static VaacRecordItem Advisory(string volcano, double hoursAgo, double latitude, double longitude, string colour) => new VaacRecordItem
        {
            Volcano = volcano, Received = DateTime.UtcNow.AddHours(-hoursAgo), AviationColorCode = colour,
            PsnCoord = new LatLon { Latitude = latitude, Longitude = longitude }
        };

        [Fact]
        public void VaacKeepsTheNewestAdvisoryPerVolcanoAndMatchesItByCoordinates()
        {
            var saved = VaacRepository.Locations;
            try
            {
                VaacRepository.Locations = new List<VaacRecordItem>
                {
                    Advisory("Etna", 10, 37.60, 15.20, "ORANGE"),
                    Advisory("Etna", 1, 37.75, 15.00, "RED"),
                    Advisory("Stromboli", 5, 38.79, 15.21, "YELLOW"),
                };
                // After this call only the newest advisory per volcano by Received time is
                // matched, as the asserts below show.
                VaacRepository.InitUniqueLocations();

                // The point is 0.002° and 0.001° from the newer Etna advisory, close enough to
                // match it.
                Assert.Equal("RED", VaacRepository.GetVaacRecordItem(37.748, 14.999)?.AviationColorCode);
                Assert.Equal("YELLOW", VaacRepository.GetVaacRecordItem(38.789, 15.213)?.AviationColorCode);
                // The older Etna advisory is dropped, and nothing is near a point 0.06 degrees away.
                Assert.Null(VaacRepository.GetVaacRecordItem(37.60, 15.20));
                Assert.Null(VaacRepository.GetVaacRecordItem(37.75, 15.06));
            }
            finally
            {
                VaacRepository.Locations = saved;
                // Rebuilding after the restore puts the matched set back in step with the saved
                // data.
                VaacRepository.InitUniqueLocations();
            }
        }

        [Fact]
        public void ActiveVolcanoesMatchWithinAFewKilometresAndAcrossThe180thMeridian()
        {
            var saved = ActiveVolcanoesRepository.activeVolcanoes;
            try
            {
                ActiveVolcanoesRepository.activeVolcanoes = new List<Volcano>
                {
                    new Volcano { Name = "Etna", Latitude = 37.748, Longitude = 14.999, Description = "Etna report" },
                    new Volcano { Name = "East", Latitude = 51.9, Longitude = 179.6, Description = "x" },
                    new Volcano { Name = "West", Latitude = 51.8, Longitude = -178.8, Description = "x" },
                    new Volcano { Name = "Far", Latitude = 51.8, Longitude = -170, Description = "x" },
                };

                // 15.02 is 0.021° east of Etna, about 0.021 × 111.32 × cos 37.75° ≈ 1.9 km, so it
                // matches. 15.06 is about 5.4 km away and does not.
                Assert.Equal("Etna report", ActiveVolcanoesRepository.GetDescriptionIfActive(new Volcano { Latitude = 37.75, Longitude = 15.02 }));
                Assert.Equal(string.Empty, ActiveVolcanoesRepository.GetDescriptionIfActive(new Volcano { Latitude = 37.75, Longitude = 15.06 }));

                // The box runs from 179° east to 178° west, crossing the 180th meridian. East at
                // 179.6 and West at −178.8 fall inside it, and Far at −170 does not.
                var found = ActiveVolcanoesRepository.GetActiveVolcanoes(50, 53, 179, -178).ConvertAll(v => v.Name);
                // The matches come back in the list's own order.
                Assert.Equal(new[] { "East", "West" }, found);
            }
            finally
            {
                ActiveVolcanoesRepository.activeVolcanoes = saved;
            }
        }
    }
}
