/*
 * Keeps a local copy of the bundled Airports.db in the Personal folder and reads and writes its
 * Airport table through one static SQLite connection opened on first use. UpdateDatabase refreshes
 * the table from the web. GetAllAirports walks the listing pages, GetAirportsOnPage cuts each page
 * into table rows, and GetAirport pulls each field out of a row with regular expressions. Each
 * scraped airport is then looked up by ICAO and either inserted or updated. Only GetAirports calls
 * EnsureDatabase, so it must run before any other method opens the connection.
 */
using System;
using SQLite;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

namespace Volcanoes
{
    public class AirportsRepository
    {
        const string DatabaseName = "Airports.db";
        /// <summary>
        /// Shared by every query method; EnsureConnection creates it once, and it is not closed
        /// anywhere in this class.
        /// </summary>
        private static SQLiteConnection _connection;
		public const int MarkersLimit = 30;

        /// <summary>
        /// Joins the Personal folder and the file name with '/', the separator used on Android.
        /// </summary>
        static string GetDatabasePath()
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return documentsPath + "/" + DatabaseName;
        }

        /// <summary>
        /// Copies the bundled asset only when no file is there yet, so an existing copy is kept
        /// even if the bundled database changes.
        /// </summary>
        public static void EnsureDatabase()
        {
			// The asset is opened before the existence check and is closed on both paths.
			var resourceStream = AssetsHelper.Assets.Open(DatabaseName);

            var databasePath = GetDatabasePath();
			if (File.Exists(databasePath))
            {
				resourceStream.Close();
				return;
            }
            
            if (!File.Exists(databasePath))
            {
                // The file is created empty before the copy; if CopyTo throws, the partial file is
                // deleted, so the next run copies again.
                var databaseFileStream = File.Create(databasePath);
                try { resourceStream.CopyTo(databaseFileStream); }
                catch { databaseFileStream.Close(); File.Delete(databasePath); throw; }
                if (databaseFileStream != null) databaseFileStream.Close();
            }
            if (resourceStream != null) resourceStream.Close();
        }

        /// <summary>
        /// Opens connection to database.
        /// </summary>
        private static void EnsureConnection()
        {
            // This does not copy the database. If the file is missing, the default open flags
            // create an empty one, and EnsureDatabase then sees a file and skips the copy.
            if (_connection == null)
                _connection = new SQLiteConnection(GetDatabasePath(), true);
        }

		/// <summary>
		/// A failed insert or update is logged, and the loop goes on with the next airport. The
		/// ICAO lookup sits outside the try, so a failure there ends the whole update. Rows are
		/// matched only by ICAO, and UpdateAirport keys on the stored ICAO.
		/// </summary>
		static public void UpdateDatabase()
		{
			List<Airport> airports = GetAllAirports();
			foreach(Airport a in airports)
			{
				Airport exist = AirportsRepository.GetAirportByCode(a.ICAO);
				try
				{
	                if (exist == null)
	                    AirportsRepository.AddAirport(a);
					else
						AirportsRepository.UpdateAirport(a, exist.ICAO);
				}
				catch(Exception ex)
				{
					Console.WriteLine("Faield to update database with error: " + ex.Message);
				}
			}
		}


        /// <summary>
        /// Gets the filtered airports.
        /// </summary>
        /// <returns>The filtered airports.</returns>
        /// <param name="fromLatitude">From latitude.</param>
        /// <param name="toLatitude">To latitude.</param>
        /// <param name="fromLongitude">From longitude.</param>
        /// <param name="toLongitude">To longitude.</param>
		static public List<Airport> GetAirports(double fromLatitude, double toLatitude, double fromLongitude, double toLongitude)
        {
            Console.WriteLine("GetAirports, coords: " + fromLatitude.ToString() + ", " + toLongitude.ToString() + " - " + toLatitude.ToString() + ", " + fromLongitude.ToString());
            // Runs before EnsureConnection so that the first connection opens the copied file
            // rather than a new empty one.
            EnsureDatabase();
            DateTime start = DateTime.Now;
            EnsureConnection();

            var cultureInfo = new CultureInfo("en-US");
            string sql = "SELECT * FROM Airport";

            Console.WriteLine("SQL: " + sql);
            // The query has no WHERE or LIMIT, so the result holds every stored airport.
            var items = _connection.Query<Airport>(sql);
			Console.WriteLine("LoadFromDatabase completed: " + DateTime.Now.Subtract(start).ToString());
            return items;
        }

        /// <summary>
        /// Folds accented letters to ASCII one character at a time. FormD splits 'é' into 'e' plus
        /// a combining accent, and only the parts below 128 are kept, so 'Ñandú' becomes 'Nandu'. A
        /// character that is still one code unit after FormD, such as 'ø', is copied as is. A
        /// character that decomposes into no ASCII part is kept whole.
        /// </summary>
        private static string LatinToAscii(string InString)
        {
            string result = string.Empty;
            for (int i = 0; i < InString.Length; i++)
            {
                string Letter = InString.Substring(i, 1);
                Letter = Letter.Normalize(NormalizationForm.FormD);
                if (Letter.Length == 1) 
                    result += Letter;
                else
                {
                    int asciiCount = 0;
                    for (int j = 0; j < Letter.Length; j++)
                    {
                        char c = Letter[j];
                        if ((int)c < 128)
                        {
                            result += c.ToString();
                            asciiCount++;
                        }
                    }
                    if (asciiCount == 0) 
                        result += InString.Substring(i, 1);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the airports by name.
        /// </summary>
        /// <returns>The airports by name.</returns>
        /// <param name="text">Name.</param>
		public static List<Airport> GetAirportsByName(string text)
        {
            Console.WriteLine("GetAirportsByName");
            if (String.IsNullOrEmpty(text))
                return null;

            EnsureConnection();

            string sql = "select * from Airport WHERE Name LIKE ?;";
            return _connection.Query<Airport>(sql, text + "%");
        }

        /// <summary>
        /// Gets the airport by name.
        /// </summary>
        /// <returns>The airport by name.</returns>
        /// <param name="text">Name.</param>
		public static Airport GetAirportByName(string text)
        {
            Console.WriteLine("GetAirportByName");
            if (String.IsNullOrEmpty(text))
                return null;

            EnsureConnection();

            string sql = "select * from Airport WHERE name LIKE ?;";
            return _connection.Query<Airport>(sql, text).FirstOrDefault();
        }

		public static Airport GetAirportById(int id)
        {
            Console.WriteLine("GetAirportById: " + id.ToString());
            EnsureConnection();

            // id is an int, so it is formatted straight into the SQL text; a missing row gives
            // null.
            string sql = string.Format("select * from Airport WHERE ID = {0};", id);
			return _connection.Query<Airport>(sql).FirstOrDefault();
        }

		public static Airport GetAirportByCode(string code)
        {
            Console.WriteLine("GetAirportByCode: " + code);
            EnsureConnection();

			string sql = "select * from Airport WHERE ICAO = ?;";
			return _connection.Query<Airport>(sql, code).FirstOrDefault();
        }

		/// <summary>
		/// Id is left out of the column list so that AUTOINCREMENT assigns it, and the thirteen
		/// values follow the column order one to one. Returns true only when exactly one row was
		/// inserted.
		/// </summary>
		public static bool AddAirport(Airport v)
        {
            Console.WriteLine("AddAirport: " + v.Name);
            EnsureConnection();
            
			string sql = "INSERT INTO Airport (Name, Latitude, Longitude, Elevation, Url, Country, Municipality, ICAO, IATA, WebSite, WikiPage, LongestRunwayLength, Passengers2016) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";
            int result = _connection.Execute(sql,
                                     v.Name, v.Latitude, v.Longitude, v.Elevation, v.Url,
                                     v.Country, v.Municipality, v.ICAO, v.IATA, v.WebSite, v.WikiPage, v.LongestRunwayLength, v.Passengers2016);
            Console.WriteLine("Inserted: " + result.ToString());
            return result == 1;
        }

		/// <summary>
		/// Rewrites every scraped column of the rows whose ICAO equals code; the last bound value
		/// is code, used by the WHERE clause. Returns true only when exactly one row changed, so no
		/// match or several rows sharing an ICAO both give false.
		/// </summary>
		public static bool UpdateAirport(Airport v, string code)
        {
            Console.WriteLine("UpdateAirport: " + v.Name);
            EnsureConnection();

			string sql = "UPDATE Airport SET Name = ?, Latitude = ?, Longitude = ?, Elevation = ?, Url = ?, Country = ?, Municipality = ?, ICAO = ?, IATA = ?, WebSite = ?, WikiPage = ?, LongestRunwayLength = ?, Passengers2016 = ? WHERE ICAO = ?;";
            int result = _connection.Execute(sql,
                                     v.Name, v.Latitude, v.Longitude, v.Elevation, v.Url,
                                     v.Country, v.Municipality, v.ICAO, v.IATA, v.WebSite, v.WikiPage, v.LongestRunwayLength, v.Passengers2016, code);
            Console.WriteLine("Updated: " + result.ToString());
            return result == 1;
        }

		public static List<Airport> GetAllAirports()
        {            
            Console.WriteLine("GetAllAirports");
			List<Airport> airports = new List<Airport>();
            // Pages 1 to 23 are fetched; a failed page is retried once by stepping the counter
            // back, and skipped when it fails again.
            int retriedPage = 0;
            for (int page = 1; page <= 23; page++)
            {
                try
                {
					// Only a download error from GetAirportsOnPage reaches the catch below; a
					// single bad row is caught inside that method.
					List<Airport> pageAirports = GetAirportsOnPage(page);
                    airports.AddRange(pageAirports);
                }
                catch(Exception ex)
                {
                    Console.WriteLine("Failed to get page with error: " + ex.Message);
                    // Trace for page 5 failing: retriedPage becomes 5 and page drops to 4, and the
                    // loop's increment brings it back to 5 for a second try. If that try fails
                    // too, retriedPage equals page, so the loop moves on to 6. Starting
                    // retriedPage at 0 lets page 1 be retried as well.
                    if (retriedPage != page)
                    {
                        retriedPage = page;
                        page--;
                    }
                }
            }
            return airports;
        }

        /// <summary>
        /// Downloads one listing page and returns one Airport per table row that opens with a th
        /// cell of class right. A row whose fields fail to parse is logged and left out. Download
        /// errors are not caught here; they reach GetAllAirports.
        /// </summary>
        private static List<Airport> GetAirportsOnPage(int page)
        {
            Console.WriteLine("GetAirportsOnPage: " + page.ToString());
			List<Airport> airports = new List<Airport>();
            using(WebClient client = new WebClient()) 
            {
                string document = client.DownloadString(string.Format("http://www.aviationfanatic.com/ent_list.php?ent=7&pg={0}&AP_Type=L", page));

                // Group 1 runs from the row's th cell up to the closing tr. The lazy [\s\S]*?
                // stops at the first </tr>, so each match stays within one row.
                string pattern = @"<tr>\s+(<th class=""right"">[\s\S]*?)<\/tr>";
                MatchCollection rows = Regex.Matches(document, pattern);

                foreach (Match match in rows)
                {
                    if (match == null)
                        return null;

					if (match.Groups [1].Success) 
	                {
                        try
                        {
		                    Airport a = GetAirport(match.Groups[1].Value);
	                        airports.Add(a);
                        }
                        catch(Exception ex)
                        {
                            Console.WriteLine("GetAirportsOnPage failed with error: " + ex.Message);
                        }
                    }
                }
            }
            return airports;
        }

		/// <summary>
		/// Builds an Airport from one row's HTML. Each string field takes group 1 of the first
		/// match of its pattern and stays null when there is no match. Numeric fields stay 0 when
		/// their text is missing. Text that fails to parse throws, which drops the row in
		/// GetAirportsOnPage.
		/// </summary>
		private static Airport GetAirport(string text)
        {
            Console.WriteLine("GetAirport");
			Airport a = new Airport 
			{ 
				ICAO = GetMatchedText(text, @"<a href=""ent_show\.php\?ent=7&amp;AP_ICAO=([A-Z]*?)"""),
				Name = WebUtility.HtmlDecode(GetMatchedText(text, @"<\/a><\/td>\s+<td>([\s\S]*?)<\/td>")), 
				IATA = GetMatchedText(text, @"<td>([A-Z]*?)<\/td>"), 
				Url = GetMatchedText(text, ""),
				WikiPage = WebUtility.HtmlDecode(GetMatchedText(text, @"<td class=""center""><a href=""(https:[\s\S]*?)"" rel=""external"">")),
				Country = GetMatchedText(text, @"<a href=""ent_list\.php\?ent=7&amp;AP_Country=..\"">\s?([\s\S]*?)<\/a><\/td>"),
                Municipality = WebUtility.HtmlDecode(GetMatchedText(text, @"[\d]+<\/a><\/td>\s+<td>([\s\S]*?)<\/td>\s+<td class=""center"">")),
                WebSite = GetMatchedText(text, @"<\/a><\/td>\s+<td class=""center""><a href=""(https?:[\s\S]*?)"" rel=""external"">")
			};

			// Both coordinates come from the first static map link, written as center=lat,lon and
			// followed by &amp;.
			string latitude = GetMatchedText(text, @"staticmap\?center=([\d\.\-]*?),");
			string longitude = GetMatchedText(text, @",([\d\.\-]*?)&amp;");

			// Matches only in rows whose type link reads Large airport; other rows keep Elevation
			// 0 and log a failure.
			string elevation = GetMatchedText(text, @"Large airport<\/a><\/td>\s+<td class=""right"">([\d\-\s]*?)<\/td>");
            // Takes the second td of class right in the row (index 1); the passenger count below
            // takes the third (index 2).
            string runwayLength = GetMatchedTextExt(text, @"<td class=""right"">([\d\s\.\-]*?)<\/td>", 1);
            // The character class lists &, n, b, s, p and ; as single characters, so a run of
            // &nbsp; entities between digits is captured and then removed below.
            string passenger2016 =  GetMatchedTextExt(text, @"<td class=""right"">([\d\s\.\-&nbsp;]*?)<\/td>", 2);


            if (!string.IsNullOrEmpty(elevation))
			{
				elevation = elevation.Replace(" ", "");
				// Spaces are stripped and the current culture's thousands separators are accepted;
				// the value is then scaled and truncated. For example, '1 234' becomes 1234, times
				// 0.3048 gives 376.12, and 376 is stored.
				a.Elevation = (int)(int.Parse(elevation, NumberStyles.Integer | NumberStyles.AllowThousands) * 0.3048);
			}
			else
			{
				Console.WriteLine("Failed to parse elevation: " + elevation);
			}

			if (!string.IsNullOrEmpty(latitude) && !string.IsNullOrEmpty(longitude))
			{
				// The page writes a decimal dot whatever the device culture.
				a.Latitude = double.Parse(latitude, CultureInfo.InvariantCulture);
				a.Longitude =  double.Parse(longitude, CultureInfo.InvariantCulture);
			}
			else
			{
				Console.WriteLine("Failed to parse coords: " + latitude + ", " + longitude);
			}

           if (!string.IsNullOrEmpty(runwayLength))
            {
                runwayLength = runwayLength.Replace(" ", "");
                a.LongestRunwayLength = int.Parse(runwayLength, NumberStyles.Integer | NumberStyles.AllowThousands);
            }
            else
            {
                Console.WriteLine("Failed to parse length: " + runwayLength);
            }
            if (!string.IsNullOrEmpty(passenger2016))
            {
                // Removing the entities joins the digit groups, so '1&nbsp;234&nbsp;567' becomes
                // 1234567.
                passenger2016 = passenger2016.Replace("&nbsp;", "");
                a.Passengers2016 = int.Parse(passenger2016, NumberStyles.Integer | NumberStyles.AllowThousands);
            }
            else
            {
                Console.WriteLine("Failed to parse number: " + passenger2016);
            }
			Console.WriteLine("Name: " + a.Name + ", elevation: " + a.Elevation.ToString() + ", latitude: " + a.Latitude.ToString() + ", longitude: " + a.Longitude.ToString());
			return a;
        }

        /// <summary>
        /// Returns group 1 of the first match, or null when the pattern does not match, since a
        /// failed match reports Groups[1].Success as false.
        /// </summary>
        private static string GetMatchedText(string text, string pattern)
        {
            Match match = Regex.Match(text, pattern);

            if (match == null)
                return null;

            string result = null;
            if (match.Groups [1].Success) 
            {
                result = match.Groups[1].Value;
            }
            return result;
        }

        /// <summary>
        /// Returns the first capture group of the match at index, or null when there are not that
        /// many matches.
        /// </summary>
        private static string GetMatchedTextExt(string text, string pattern, int index = 0)
        {
            MatchCollection matches = Regex.Matches(text, pattern);

            if (matches == null || index >= matches.Count)
                return null;

            string result = null;
            if (matches[index].Groups [1].Success) 
            {
                result = matches[index].Groups [1].Value;
            }
            return result;
        }

    }
}
