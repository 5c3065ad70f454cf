/*
 * Row model for the SQLite Airport table: Id is assigned by the database on insert, and the other
 * fields are filled by the scraper in AirportsRepository.
 */
using SQLite;
using System.Xml.Serialization;

namespace Volcanoes
{
    public class Airport
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public string ICAO { get; set; }

        public string Name { get; set; }

        public string IATA { get; set; }

        public string Country { get; set; }

        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public string Municipality { get; set; }

        /// <summary>
        /// Holds the scraped figure times 0.3048, truncated, so 1000 becomes 304.
        /// </summary>
        public int Elevation { get; set; }

        public int LongestRunwayLength { get; set; }

        public int Passengers2016 { get; set; }
        
        public string WikiPage { get; set; }

        public string Url { get; set; }

        public string WebSite { get; set; }
    }
}
