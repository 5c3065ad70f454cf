// Replacement for the two web sites the data-upkeep calls scrape: the aviation site's airport list
// pages and the volcano site's A to Z list and volcano pages, generated from the data folder in the
// markup that AirportsRepository and AllVolcanoesRepository parse.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Volcanoes.Services
{
    public sealed partial class ServicesServer
    {
        /// <summary>
        /// The number of airport list pages the app reads.
        /// </summary>
        const int AirportPages = 23;

        void AddPageRoutes()
        {
            Map("GET", "http://www.aviationfanatic.com/ent_list.php", (r, a) => Html(AirportPage(int.Parse(r.QueryOrDefault("pg") ?? "1", Inv))));
            Map("GET", "https://www.volcanodiscovery.com/volcanoes/alphabetical-list/a-z.html", (r, a) =>
            {
                var items = Data("volcano-list.json").OrderBy(v => (string)v["Name"], StringComparer.Ordinal).Select(v => string.Format(Inv,
                    "<li><b><a href=\"volcano/{0}/{1}.html\">{2}</a></b> {3}</li>",
                    (int)v["Id"], Slug((string)v["Name"]), WebUtility.HtmlEncode((string)v["Name"]), WebUtility.HtmlEncode((string)v["Region"])));
                return Html(Page("Volcanoes A-Z", "<ul>\n" + string.Join("\n", items) + "\n</ul>"));
            });
            Map("GET", "https://www.volcanodiscovery.com/volcano/*/*", (r, a) =>
            {
                var v = Data("volcano-list.json").FirstOrDefault(x => (string)x["Id"] == a[0]);
                if (v == null)
                    return NotFound;
                double lat = (double)v["Latitude"], lon = (double)v["Longitude"];
                int metres = (int)v["Elevation"];
                // Unsigned numbers; the hemisphere letters give the sign.
                var box = string.Format(Inv, "<div class=\"volcanobox\">\n<div class=\"small\"> {0} m ({1} ft)<br />{2}, {3:0.000}°{4} / {5:0.000}°{6}</div>\n</div>",
                    metres, (int)Math.Round(metres / 0.3048), WebUtility.HtmlEncode((string)v["Region"]), Math.Abs(lat), lat < 0 ? "S" : "N", Math.Abs(lon), lon < 0 ? "W" : "E");
                return Html(Page((string)v["Name"], "<h1>" + WebUtility.HtmlEncode((string)v["Name"]) + "</h1>\n" + box));
            });
        }

        /// <summary>
        /// One list page: the airports whose position in the data falls on this page, as table rows
        /// with the ICAO link, name, IATA, country link, map link, municipality, type, elevation
        /// (ft), longest runway (m), passengers, wiki and web site.
        /// </summary>
        string AirportPage(int page)
        {
            var rows = new StringBuilder("<table>\n<tr>\n<th>#</th><th>ICAO</th><th>Name</th><th>IATA</th><th>Country</th><th>Location</th><th>City</th><th>Type</th><th>Elevation (ft)</th><th>Runway (m)</th><th>Passengers</th><th>Wiki</th><th>Web</th>\n</tr>\n");
            var airports = Data("airports.json").ToList();
            for (int i = page - 1; i >= 0 && i < airports.Count; i += AirportPages)
            {
                var x = airports[i];
                double lat = (double)x["Latitude"], lon = (double)x["Longitude"];
                rows.AppendFormat(Inv, "<tr>\n<th class=\"right\">{0}</th>\n", i + 1);
                rows.AppendFormat(Inv, "<td><a href=\"ent_show.php?ent=7&amp;AP_ICAO={0}\">{0}</a></td>\n<td>{1}</td>\n<td>{2}</td>\n", x["ICAO"], WebUtility.HtmlEncode((string)x["Name"]), x["IATA"]);
                rows.AppendFormat(Inv, "<td><a href=\"ent_list.php?ent=7&amp;AP_Country={0}\">{1}</a></td>\n", x["CountryCode"], x["Country"]);
                rows.AppendFormat(Inv, "<td><a href=\"https://maps.googleapis.com/maps/api/staticmap?center={0},{1}&amp;zoom=12&amp;size=400x400\">{0}, {1}</a></td>\n", lat, lon);
                rows.AppendFormat(Inv, "<td>{0}</td>\n<td class=\"center\"><a href=\"ent_list.php?ent=7&amp;AP_Type=L\">Large airport</a></td>\n", WebUtility.HtmlEncode((string)x["Municipality"]));
                rows.AppendFormat(Inv, "<td class=\"right\">{0}</td>\n<td class=\"right\">{1}</td>\n<td class=\"right\">{2}</td>\n",
                    Grouped((long)x["ElevationFt"], " "), Grouped((long)x["RunwayM"], " "), Grouped((long)x["Passengers"], "&nbsp;"));
                rows.AppendFormat(Inv, "<td class=\"center\"><a href=\"{0}\" rel=\"external\">Wiki</a></td>\n<td class=\"center\"><a href=\"{1}\" rel=\"external\">Web</a></td>\n</tr>\n",
                    WebUtility.HtmlEncode((string)x["Wiki"]), x["Website"]);
            }
            return Page("Large airports, page " + page, rows.Append("</table>").ToString());
        }

        static string Grouped(long value, string separator)
        {
            return value.ToString("N0", Inv).Replace(",", separator);
        }

        static string Slug(string name)
        {
            return Regex.Replace(name.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
        }

        static string Page(string title, string body)
        {
            return "<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<title>" + WebUtility.HtmlEncode(title) + "</title>\n</head>\n<body>\n" + body + "\n</body>\n</html>\n";
        }
    }
}
