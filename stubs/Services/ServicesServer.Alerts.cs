// Replacement for the alert server (https://eruption-alerts.example/api): weekly activity, VAAC
// advisories, the push-token store, the watched locations and the SO2 readings, from the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Volcanoes.Services
{
    public sealed partial class ServicesServer
    {
        void AddAlertRoutes()
        {
            const string api = "https://eruption-alerts.example/api/";
            Map("GET", api + "activity/latest", (r, a) => Json(Activity()));
            Map("GET", api + "alert/latest", (r, a) => Json(Advisories()));
            Map("POST", api + "alert/register", (r, a) =>
            {
                var request = JObject.Parse(r.Body);
                var segments = request["segment"] as JArray;
                tokens[(string)request["deviceToken"]] = new RegisteredToken((string)request["platform"], segments == null ? new string[0] : segments.Select(s => (string)s).ToArray(), (string)request["senderId"]);
                return Empty;
            });
            Map("POST", api + "alert/unregister", (r, a) =>
            {
                RegisteredToken removed;
                tokens.TryRemove((string)JObject.Parse(r.Body)["deviceToken"], out removed);
                return Empty;
            });
            Map("PUT", api + "location/*", (r, a) =>
            {
                locations[a[0]] = r.Body;
                return Json(true);
            });
            Map("GET", api + "alert/test/en/*/*", (r, a) => Json(tokens.ContainsKey(a[1])));

            Map("GET", api + "so2/regions", (r, a) => Json(Data("so2.json").Select(region =>
            {
                var week = region["Records"].Where(x => Ago(x) > DateTime.UtcNow.AddDays(-7)).ToList();
                return new
                {
                    Id = (int)region["Id"],
                    Name = (string)region["Name"],
                    HighestLevel = week.Select(x => (int)x["Level"]).DefaultIfEmpty(0).Max(),
                    LastReportDate = region["Records"].Select(Ago).DefaultIfEmpty(DateTime.MinValue).Max(),
                    DetectedSO2InPastWeek = week.Any(x => (int)x["Level"] > 0)
                };
            })));
            Map("GET", api + "so2/regions/*/records", (r, a) =>
            {
                var region = Data("so2.json").FirstOrDefault(x => (string)x["Id"] == a[0]);
                var records = region == null ? new JToken[0] : region["Records"].ToArray();
                var ordered = "true".Equals(r.QueryOrDefault("descending"), StringComparison.OrdinalIgnoreCase) ? records.OrderByDescending(Ago) : records.OrderBy(Ago);
                return Json(ordered.Select(x => new { Id = (int)x["Id"], Level = (int)x["Level"], Time_UTC = Ago(x), SO2Detected = (int)x["Level"] > 0 }));
            });
            Map("GET", api + "so2/records/*/image", (r, a) =>
            {
                var record = Data("so2.json").SelectMany(x => x["Records"]).FirstOrDefault(x => (string)x["Id"] == a[0]);
                return record == null ? NotFound : Json(Image("so2-level" + (int)record["Level"] + ".png"));
            });
        }

        /// <summary>
        /// The active volcanoes, reported for the week (Wednesday to Tuesday) that ended last Tuesday.
        /// </summary>
        object Activity()
        {
            var end = DateTime.UtcNow.Date.AddDays(-1);
            while (end.DayOfWeek != DayOfWeek.Tuesday)
                end = end.AddDays(-1);
            var period = end.AddDays(-6).ToString("d MMMM", Inv) + "-" + end.ToString("d MMMM yyyy", Inv);
            return Data("activity.json").Select(v => new
            {
                Volcano = (string)v["Volcano"],
                Description = (string)v["Description"],
                Coordinate = new { Latitude = (double)v["Latitude"], Longitude = (double)v["Longitude"] },
                ActivityType = (string)v["ActivityType"],
                ReportPeriod = period,
                Region = (string)v["Region"]
            });
        }

        object Advisories()
        {
            return Data("vaac.json").Select((v, i) =>
            {
                var received = Ago(v);
                double lat = (double)v["Latitude"], lon = (double)v["Longitude"];
                var clouds = new[] { "Obs", "Fc6", "Fc12", "Fc18" }.Select(k => v[k].Select(p => new { Latitude = (double)p[0], Longitude = (double)p[1] }).ToList()).ToList();
                var text = new List<string>
                {
                    "VA ADVISORY",
                    "DTG: " + received.ToString("yyyyMMdd/HHmm", Inv) + "Z",
                    "VAAC: " + ((string)v["Vaac"]).ToUpperInvariant(),
                    "VOLCANO: " + ((string)v["Volcano"]).ToUpperInvariant(),
                    "PSN: " + Position(lat, lon),
                    "AREA: " + ((string)v["Area"]).ToUpperInvariant(),
                    "SUMMIT ELEV: " + (int)v["SummitM"] + "M",
                    "INFO SOURCE: " + v["InfoSource"],
                    "AVIATION COLOUR CODE: " + v["AviationColorCode"],
                    "ERUPTION DETAILS: " + v["EruptionDetails"],
                    "OBS VA DTG: " + received.ToString("dd/HHmm", Inv) + "Z",
                    "OBS VA CLD: " + (clouds[0].Count == 0 ? "VA NOT IDENTIFIABLE FM SATELLITE DATA" : string.Join(" - ", clouds[0].Select(p => Position(p.Latitude, p.Longitude))))
                };
                for (int k = 1; k < 4; k++)
                    text.Add("FCST VA CLD +" + (k * 6) + " HR: " + received.AddHours(k * 6).ToString("dd/HHmm", Inv) + "Z " + (clouds[k].Count == 0 ? "NO VA EXP" : string.Join(" - ", clouds[k].Select(p => Position(p.Latitude, p.Longitude)))));
                text.Add("RMK: " + v["Rmk"]);
                text.Add("NXT ADVISORY: " + received.AddHours(6).ToString("yyyyMMdd/HHmm", Inv) + "Z");
                return new
                {
                    ObjectId = received.ToString("yyyyMMddHHmm", Inv) + (i + 1).ToString("D2", Inv),
                    Data = string.Join("\n", text),
                    Received = received,
                    VA = "VA ADVISORY",
                    Vaac = (string)v["Vaac"],
                    Volcano = (string)v["Volcano"],
                    Area = (string)v["Area"],
                    InfoSource = (string)v["InfoSource"],
                    AviationColorCode = (string)v["AviationColorCode"],
                    EruptionDetails = (string)v["EruptionDetails"],
                    Rmk = (string)v["Rmk"],
                    PsnCoord = new { Latitude = lat, Longitude = lon },
                    ObsVaCldArea = clouds[0],
                    ObsVaCld6HrsArea = clouds[1],
                    ObsVaCld12HrsArea = clouds[2],
                    ObsVaCld18HrsArea = clouds[3]
                };
            }).ToList();
        }

        /// <summary>
        /// A position as advisories write it, e.g. N3135 E13039.
        /// </summary>
        static string Position(double lat, double lon)
        {
            return (lat < 0 ? "S" : "N") + DegreesMinutes(lat, 2) + " " + (lon < 0 ? "W" : "E") + DegreesMinutes(lon, 3);
        }

        static string DegreesMinutes(double value, int width)
        {
            int minutes = (int)Math.Round(Math.Abs(value) * 60);
            return (minutes / 60).ToString("D" + width, Inv) + (minutes % 60).ToString("D2", Inv);
        }
    }
}
