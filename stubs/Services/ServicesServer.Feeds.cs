// Replacement for the app-services server (more apps, nag and coming-soon messages), the quake feed
// and the geocoding service, answering from the data folder.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Volcanoes.Services
{
    public sealed partial class ServicesServer
    {
        void AddFeedRoutes()
        {
            const string system = "http://system.app-services.example/api/";
            Map("GET", system + "moreapps/*", (r, a) => Json(Data("apps.json")
                .Where(x => !a[0].Equals((string)x["AppId"], StringComparison.OrdinalIgnoreCase))
                .Select(x => new
                {
                    Name = (string)x["Name"],
                    Description = (string)x["Description"],
                    Url = "https://play.google.com/store/apps/details?id=" + x["Package"],
                    Icon = Image((string)x["Icon"])
                })));
            Map("GET", system + "nagmessage/*", (r, a) =>
            {
                var nag = Data("messages.json")["Nag"];
                if ((DateTime)nag["Date"] <= QueryDate(r, "lastDisplayedDate"))
                    return NoContent;
                return Json(new { Title = (string)nag["Title"], Message = (string)nag["Message"], Url = (string)nag["Url"] });
            });
            Map("GET", system + "soon/*", (r, a) =>
            {
                var soon = Data("messages.json")["Soon"];
                var expiry = (DateTime)soon["ExpiryDate"];
                if ((DateTime)soon["Date"] <= QueryDate(r, "lastDisplayedDate") || expiry <= QueryDate(r, "expiresAfterDate"))
                    return NoContent;
                bool noImage = "true".Equals(r.QueryOrDefault("noImage"), StringComparison.OrdinalIgnoreCase);
                return Json(new { Title = (string)soon["Title"], Message = (string)soon["Message"], ExpiryDate = expiry, Image = noImage ? null : Image((string)soon["Image"]) });
            });

            const string quakes = "http://seismic-feed.example/api/earthquakes/";
            Map("PUT", quakes + "recentquakes/*/*", (r, a) => Json(Quakes(Num(a[0]), Num(a[1]), DateTime.UtcNow, null, true)));
            Map("PUT", quakes + "recentquakesadvanced/*/*/*/*/*/*/*/*/*", (r, a) =>
            {
                var time = DateTime.SpecifyKind(DateTime.ParseExact(a[2], "yyyyMMddHHmmss", Inv), DateTimeKind.Utc);
                var places = string.IsNullOrWhiteSpace(r.Body) ? null : JToken.Parse(r.Body) as JArray;
                return Json(new { List = Quakes(Num(a[0]), Num(a[1]), time, places, a[6] == "Date") });
            });

            // Unlike the real Geocoding API, which answers a request without a valid key with
            // REQUEST_DENIED, this route ignores the key and every query parameter but latlng and
            // address.
            Map("GET", "https://maps.googleapis.com/maps/api/geocode/json", (r, a) =>
            {
                var entries = Data("gazetteer.json");
                IEnumerable<JToken> found;
                var latlng = r.QueryOrDefault("latlng");
                if (latlng != null)
                {
                    var p = latlng.Split(',').Select(Num).ToArray();
                    // Reverse lookup gives only the one nearest gazetteer entry, however far away
                    // it is, where the real service usually returns several results for a point,
                    // from street level up to the country.
                    found = entries.OrderBy(x => HaversineKm(p[0], p[1], (double)x["Latitude"], (double)x["Longitude"])).Take(1);
                }
                else
                {
                    var name = (r.QueryOrDefault("address") ?? string.Empty).Trim();
                    // Address search is a case-insensitive substring match on entry names, and a
                    // blank or missing address gives ZERO_RESULTS, where the real service answers
                    // INVALID_REQUEST.
                    found = entries.Where(x => name.Length > 0 && ((string)x["Name"]).Contains(name, StringComparison.OrdinalIgnoreCase));
                }
                // Each result carries only formatted_address and geometry.location, while the real
                // service's results also hold address_components, place_id and types.
                var results = found.Select(x => new
                {
                    formatted_address = (string)x["Address"],
                    geometry = new { location = new { lat = (double)x["Latitude"], lng = (double)x["Longitude"] } }
                }).ToList();
                return Json(new { results, status = results.Count > 0 ? "OK" : "ZERO_RESULTS" });
            });
        }

        static DateTime QueryDate(Request request, string name)
        {
            var text = request.QueryOrDefault(name);
            return string.IsNullOrEmpty(text) ? DateTime.MinValue : DateTime.Parse(text, Inv);
        }

        /// <summary>
        /// Quakes in the days before the time: those at or above the magnitude, plus those within a
        /// place's distance (km) at or above that place's magnitude. Newest first, or by magnitude.
        /// </summary>
        List<object> Quakes(double magnitude, double days, DateTime time, JArray places, bool newestFirst)
        {
            var list = Data("quakes.json").Select((q, i) => new
            {
                Name = (string)q["Name"],
                Latitude = (double)q["Latitude"],
                Longitude = (double)q["Longitude"],
                Magnitude = (double)q["Magnitude"],
                DepthKm = (double)q["DepthKm"],
                Link = "http://seismic-feed.example/quakes/" + (i + 1),
                DateAndTimeUTC = Ago(q)
            })
            .Where(q => q.DateAndTimeUTC <= time && q.DateAndTimeUTC >= time.AddDays(-days))
            .Where(q => q.Magnitude >= magnitude || places != null && places.Any(p => q.Magnitude >= (double)p["Magnitude"]
                && HaversineKm((double)p["Latitude"], (double)p["Longitude"], q.Latitude, q.Longitude) <= (double)p["Distance"]));
            return (newestFirst ? list.OrderByDescending(q => q.DateAndTimeUTC) : list.OrderByDescending(q => q.Magnitude)).ToList<object>();
        }
    }
}
