/*
 * Manages the volcano catalogue in VolcanoesData.db. EnsureDatabase puts the bundled copy in the
 * Personal folder, and the query methods read the Volcano table through one static connection.
 * GetAllVolcanoes serves map views by bounding box, capped at MarkersLimit rows, while the name,
 * URL and id lookups return lists or single rows. UpdateDatabase scrapes an alphabetical list and
 * each volcano's page from volcanodiscovery.com. It then inserts the volcanoes that have no stored
 * volcano near their coordinates, numbering them after the current highest Id.
 */
using System;
using SQLite;
using System.IO;
using System.Linq;

namespace Volcanoes
{
    /// <summary>
    /// Static repository over the bundled VolcanoesData.db, opened through one lazily
    /// created connection.
    /// </summary>
    public class AllVolcanoesRepository
	{
        const string DatabaseName = "VolcanoesData.db";
        private static SQLiteConnection _connection;
		/// <summary>
		/// Caps the rows that each bounding-box query returns.
		/// </summary>
		public const int MarkersLimit = 30;

        static string GetDatabasePath()
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return documentsPath + "/" + DatabaseName;
        }

        /// <summary>
        /// Copies the bundled file when none exists, or when UserRepository reports a stored
        /// version below 1.5.0 (for example 1.4.2); File.Create truncates the old copy first. The
        /// version is read only when the file exists. Any error during the copy is swallowed, which
        /// leaves whatever file is on disk.
        /// </summary>
        public static void EnsureDatabase()
        {
			// Opened on every call, including the calls that return early.
			var resourceStream = AssetsHelper.Assets.Open(DatabaseName);

            var databasePath = GetDatabasePath();
			if (File.Exists(databasePath) && 
				UserRepository.GetDatabaseVersion() >= new Version(1, 5,0))
            {
				resourceStream.Close();
				return;
            }
            
			try
			{
	            var databaseFileStream = File.Create(databasePath);
	            resourceStream.CopyTo(databaseFileStream);
	            if (databaseFileStream != null) databaseFileStream.Close();
	            if (resourceStream != null) resourceStream.Close();
			}
			catch
			{
			}
        }

        /// <summary>
        /// Opens connection to database.
        /// </summary>
        private static void EnsureConnection()
        {
			// Without the Create flag, a missing file makes the open throw. The error is swallowed
			// and _connection stays null, so the next call tries to open it again.
			if (_connection == null)
			{
				try
				{
					var databasePath = Volcanoes.AllVolcanoesRepository.GetDatabasePath();
					// Opened read-write, so UpdateDatabase can add volcanoes through this connection.
					_connection = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite, true);
				}
				catch(Exception)
				{
				}
			}
        }

		/// <summary>
		/// Each scraped volcano with coordinates other than (0, 0) is checked against a box 0.03
		/// degrees each way. For 10.00, 20.00 the box spans 9.97 to 10.03 and 19.97 to 20.03, and
		/// any stored volcano inside it counts as the same one. Scraped volcanoes are not compared
		/// with each other, so two close new ones are both added.
		/// </summary>
		static public void UpdateDatabase()
        {
            var missing = new System.Collections.Generic.List<Volcano>();
            var discoveryVolcanoes = GetDiscoveryVolcanoes();
            foreach (var v in discoveryVolcanoes)
            {
                // A volcano keeps (0, 0) when its page gave no coordinates, so such volcanoes are
                // left out.
                if (v.Latitude != 0 || v.Longitude != 0)
                {
                    var offset = 0.03;
                    // GetAllVolcanoes also runs EnsureDatabase, so the copy check repeats for
                    // every scraped volcano.
                    var exist = Volcanoes.AllVolcanoesRepository.GetAllVolcanoes(v.Latitude - offset, v.Latitude + offset, v.Longitude - offset, v.Longitude + offset).FirstOrDefault();
                    if (exist == null)
                        missing.Add(v);
                }
            }
            
            Console.WriteLine("Missing: " + missing.Count.ToString());
            foreach(var v in missing)
            {
                Console.WriteLine(v.Name + ", " + v.Url);
				Volcanoes.AllVolcanoesRepository.AddVolcano(v);
            }
        }

        /// <summary>
        /// Gets the filtered volcanoes.
        /// </summary>
        /// <returns>The filtered volcanoes.</returns>
        /// <param name="fromLatitude">From latitude.</param>
        /// <param name="toLatitude">To latitude.</param>
        /// <param name="fromLongitude">From longitude.</param>
        /// <param name="toLongitude">To longitude.</param>
		static public System.Collections.Generic.List<Volcano> GetAllVolcanoes(double fromLatitude, double toLatitude, double fromLongitude, double toLongitude)
        {
			Console.WriteLine("GetAllVolcanoes, coords: " + fromLatitude.ToString() + ", " + toLongitude.ToString() + " - " + toLatitude.ToString() + ", " + fromLongitude.ToString());

			Volcanoes.AllVolcanoesRepository.EnsureDatabase();

            DateTime start = DateTime.Now;
			Volcanoes.AllVolcanoesRepository.EnsureConnection();

            // Formatting with en-US keeps the decimal point as '.' in the SQL text whatever the
            // device culture.
            var cultureInfo = new System.Globalization.CultureInfo("en-US");
            string sql = "SELECT * FROM Volcano";
            // A box that crosses the 180th meridian has fromLongitude east and toLongitude west,
            // for example 170 to -170. In that case a volcano matches when its longitude is above
            // 170 or below -170; otherwise a plain BETWEEN is used. Latitude is always tested with
            // BETWEEN, so fromLatitude must be the smaller value.
            if (fromLongitude > 0 && toLongitude < 0)
                sql += string.Format(" WHERE Latitude BETWEEN {0} AND {1} AND (Longitude > {2} OR Longitude < {3})", 
				                     fromLatitude.ToString(cultureInfo), toLatitude.ToString(cultureInfo), fromLongitude.ToString(cultureInfo), toLongitude.ToString(cultureInfo));
            else
                sql += string.Format(" WHERE Latitude BETWEEN {0} AND {1} AND Longitude BETWEEN {2} AND {3}", 
				                     fromLatitude.ToString(cultureInfo), toLatitude.ToString(cultureInfo), fromLongitude.ToString(cultureInfo), toLongitude.ToString(cultureInfo));
			// SQLite sorts NULL lowest, so DESC puts rows with a WebCam value first. Those rows
			// are the ones kept when more than MarkersLimit (30) rows match.
			sql += string.Format(" ORDER BY WebCam DESC LIMIT {0}", MarkersLimit);

            Console.WriteLine("SQL: " + sql);

            var items = _connection.Query<Volcano>(sql);
			Console.WriteLine("LoadFromDatabase completed: " + DateTime.Now.Subtract(start).ToString());
            return items;
        }

        /// <summary>
        /// Same folding as in AirportsRepository: each character is decomposed with FormD and only
        /// its ASCII parts are kept, so 'é' becomes 'e'. A character with no ASCII part is kept
        /// unchanged.
        /// </summary>
        private static string LatinToAscii(string InString)
        {
            string result = string.Empty;
            for (int i = 0; i < InString.Length; i++)
            {
                string Letter = InString.Substring(i, 1);
                Letter = Letter.Normalize(System.Text.NormalizationForm.FormD);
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
        /// Gets the  volcanoes by name.
        /// </summary>
        /// <returns>The volcanoes by name.</returns>
        /// <param name="text">Name.</param>
        public static System.Collections.Generic.List<Volcano> GetVolcanoesByName(string text)
        {
            Console.WriteLine("GetVolcanoesByName");
            if (String.IsNullOrEmpty(text))
                return null;

			Volcanoes.AllVolcanoesRepository.EnsureConnection();

            // Prefix match on the name: 'Et' is bound as 'Et%'. Empty or null text returns null
            // before the connection is touched.
            string sql = "select * from Volcano WHERE name LIKE ?;";
            return _connection.Query<Volcano>(sql, text + "%");
        }

        /// <summary>
        /// LIKE with no added wildcard matches the whole name while ignoring ASCII case; when
        /// several rows match, the first one is returned.
        /// </summary>
        public static Volcano GetVolcanoByName(string text)
        {
            Console.WriteLine("GetVolcanoesByName");
            if (String.IsNullOrEmpty(text))
                return null;

			Volcanoes.AllVolcanoesRepository.EnsureConnection();

            string sql = "select * from Volcano WHERE name LIKE ?;";
			var result = _connection.Query<Volcano>(sql, text);
			if(result == null)
			{
				return null;
			}
			if(result.Count == 0)
			{
				return null;
			}
            return result[0];
        }

        /// <summary>
        /// An _ in the URL is a LIKE wildcard for any one character and % matches any run, so the
        /// lookup can match more than the exact URL. The first matching row is returned.
        /// </summary>
        public static Volcano GetVolcanoByUrl(string url)
        {
            Console.WriteLine("GetVolcanoByUrl");
            if (String.IsNullOrEmpty(url))
                return null;

			Volcanoes.AllVolcanoesRepository.EnsureConnection();
            
            string sql = "select * from Volcano WHERE Url LIKE ?;";
			var result = _connection.Query<Volcano>(sql, url);
            if (result == null || result.Count == 0)
                return null;

            return result[0];
        }

        public static Volcano GetVolcanoById(int id)
        {
            Console.WriteLine("GetVolcanoById");
			Volcanoes.AllVolcanoesRepository.EnsureConnection();

            // id is an int, so it goes straight into the SQL text; no matching row gives null.
            string sql = string.Format("select * from Volcano WHERE Id = {0};", id);
			var result = _connection.Query<Volcano>(sql);

            if (result == null || result.Count == 0)
                return null;

            return result[0];
        }

        /// <summary>
        /// AddVolcano numbers new rows from this value, because Volcano.Id is a primary key without
        /// AutoIncrement.
        /// </summary>
        public static int GetMaxId()
        {
            Console.WriteLine("GetMaxId: ");
			Volcanoes.AllVolcanoesRepository.EnsureConnection();

            string sql = "select max(Id) from Volcano;";
			var result = _connection.ExecuteScalar<int>(sql);
            Console.Write(result);
            return result;
        }

		public static bool AddVolcano(Volcano v)
        {
            Console.WriteLine("AddVolcano: " + v.Name);
			Volcanoes.AllVolcanoesRepository.EnsureConnection();
            
            // The next Id is the maximum plus one, so 1500 gives 1501. The maximum is read on
            // every insert, so each added row is counted by the next call.
            var id = GetMaxId() + 1;
			// Only these seven columns are written; Description and WebCam keep the table's
			// defaults.
			string sql = "insert into Volcano (Id, Name, Latitude, Longitude, Elevation, Url, Type) values (?, ?, ?, ?, ?, ?, ?);";
			int result = _connection.Execute(sql,
                                     id, v.Name, v.Latitude, v.Longitude, v.Elevation, v.Url, v.Type);
            Console.WriteLine("Inserted: " + result.ToString());
            return result == 1;
        }

        /// <summary>
        /// Runs in two stages over one WebClient. First, the A–Z page yields a name and a relative
        /// link for each list item. Then each volcano page is downloaded in turn to fill in the
        /// coordinates, elevation and Type. Nothing here catches download errors, so one failed
        /// page ends the whole scrape, and UpdateDatabase with it.
        /// </summary>
        private static System.Collections.Generic.List<Volcano> GetDiscoveryVolcanoes()
        {
            System.Collections.Generic.List<Volcano> volcanoes = new System.Collections.Generic.List<Volcano>();
            using(System.Net.WebClient client = new System.Net.WebClient()) 
            {
                string volcanoesDoc = client.DownloadString("https://www.volcanodiscovery.com/volcanoes/alphabetical-list/a-z.html");

                //<li><b><a href="volcano/23662/agua.html">Agua, Santiaguito Lava Dome</a></b>
                string patternVolcanoes = "<li><b>(?:<a href=\"([\\w\\-\\/]+(?:.html)?)\\\">)?([\\w\\-\\.\\/\\°\\'\\+\\(\\) \\xC0-\\xFF]+)(?:<\\/a>)?";
                // Group 1, the link, is optional, so a list item without a link still gives a
                // name, with url left empty.
                System.Text.RegularExpressions.MatchCollection matchVolcanoes = System.Text.RegularExpressions.Regex.Matches(volcanoesDoc, patternVolcanoes);

                foreach (System.Text.RegularExpressions.Match m in matchVolcanoes)
                {
                    if (m == null)
                        return volcanoes;

                    string url = string.Empty;
                    string name = string.Empty;
                    if (m.Groups [1].Success)
                        url = m.Groups [1].Value;
                    if (m.Groups [2].Success)
                        name = m.Groups [2].Value;

                    Console.WriteLine(name + ", https://www.volcanodiscovery.com/" + url);
                    Volcano v = new Volcano()
                    {
                        Name = name.Trim(),
                        Url = "https://www.volcanodiscovery.com/" + url,
                    };
                    volcanoes.Add(v);
                }

                //<div class="volcanobox">
                //<div class="small">site/volcano page (e.g. comments, description, intensity, history, earthquake, analysis, weather satellite, maps):<br />
                //5393 m (17697 ft), 28.924° N / 90.791° W</div>
                string patternCoords = "<div class=\"volcanobox\">\\s?<div class=\"small\">(?:.+)(?:m|f|ft|ft.|feet)?\\)?\\s?<br \\/>(?:\\D+),\\s([\\d\\.\\-]+)\\°(?<ns>[NS])\\s\\/\\s([\\d\\.\\-]+)\\°(?<we>[WE])";
                // Group 1 is the first digit run after the leading text, commas included. The
                // sample gives '5393'; '5,393' parses as 5393 under a culture whose group
                // separator is a comma.
                string patternElevation = @"<div class=""volcanobox"">\s?<div class=""small"">(?:\D+)?\s([\d\-\,]+)?(?:\?|\+)?(?:\sm)?";

                int failedElevation = 0;
                int failedCoords = 0;
                foreach(var v in volcanoes)
                {
                    if (!string.IsNullOrEmpty(v.Url))
                    {
                        string document = client.DownloadString(v.Url);

                        // .NET numbers unnamed groups before named ones, so groups 1 and 2 stay
                        // latitude and longitude alongside ns and we. For '28.924° N / 90.791° W'
                        // they give '28.924' and, after the sign step below, '-90.791'.
                        var m = System.Text.RegularExpressions.Regex.Match(document, patternCoords);
                        if (m != null)
                        {
                            string elevation = string.Empty;
                            string latitude = string.Empty;
                            string longitude = string.Empty;

                            if (m.Groups [1].Success)
                                latitude = m.Groups [1].Value;
                            if (m.Groups [2].Success)
                                longitude = m.Groups [2].Value;
                            // The numbers are unsigned: south and west make them negative.
                            if (m.Groups ["ns"].Value == "S")
                                latitude = "-" + latitude;
                            if (m.Groups ["we"].Value == "W")
                                longitude = "-" + longitude;
                            
                            // Runs whether or not the coordinate pattern matched; a page that
                            // matches neither pattern keeps Elevation 0 and coordinates (0, 0).
                            m = System.Text.RegularExpressions.Regex.Match(document, patternElevation);
                            if (m.Groups [1].Success)
                                elevation = m.Groups [1].Value;

                            if (!string.IsNullOrEmpty(elevation))
                            {
                                // int.Parse uses the current culture here, and text it rejects
                                // throws out of the scrape.
                                v.Elevation = int.Parse(elevation, System.Globalization.NumberStyles.Integer | System.Globalization.NumberStyles.AllowThousands);
                            }
                            else
                            {
                                failedElevation++;
                                Console.WriteLine((failedElevation).ToString() + ": Failed to parse elevation: " + v.Name);
                            }

                            if (!string.IsNullOrEmpty(latitude) && !string.IsNullOrEmpty(longitude))
                            {
                                // The page writes a decimal dot whatever the device culture.
                                v.Latitude = double.Parse(latitude, System.Globalization.CultureInfo.InvariantCulture);
                                v.Longitude =  double.Parse(longitude, System.Globalization.CultureInfo.InvariantCulture);

                            }
                            else
                            {
                                failedCoords++;
                                Console.WriteLine((failedCoords).ToString() + ": Failed to parse coords: " + v.Name);
                            }

                            // Set for every volcano whose page was downloaded, even when nothing
                            // parsed; AddVolcano writes it into the row.
                            v.Type = 1;
                        }
                    }
                }
            }
            return volcanoes;
        }
    }
}
