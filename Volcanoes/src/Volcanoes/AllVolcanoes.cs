using System;
using System.Xml.Serialization;
using SQLite;
using BrilaVan.Utils;

namespace Volcanoes
{
    /// <summary>
    /// XML root that wraps the array of volcanoes.
    /// </summary>
    [Serializable]
    [XmlRoot("AllVolcanoes")]
    public class AllVolcanoes
    {
        public Volcano[] Volcanoes { get; set; }
    }

    /// <summary>
    /// Volcano.
    /// </summary>
    /// <example>
    /// <Volcano>
    /// <Name>Menengai</Name>
    /// <Lon>36.1</Lon>
    /// <Lat>-0.17</Lat>
    /// <Elevation>2132</Elevation>
    /// <Description>Volcano described as: [Wealth of Geoscience Data, Vol 22 - IGC AF021, 1991]                        Calderas up to 12 km diameter enclose: Menengai. Pyroclastics are widesread (Nakuru Tuffs and Member B) and record eruptions through the Pleistocene.</Description>
    /// <Url>http://www.volcanolive.com/menengai.html</Url>
    /// </Volcano>
    /// </example>
    [Serializable]
    [XmlRoot("Volcano")]
    public class Volcano
    {
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>The longitude.</value>
        [XmlElement(ElementName = "Lon")]
        public double Longitude { get; set; }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>The latitude.</value>
        [XmlElement(ElementName = "Lat")]
        public double Latitude { get; set; }

        /// <summary>
        /// Gets or sets the elevation.
        /// </summary>
        /// <value>The elevation.</value>
        [XmlElement(ElementName = "Elevation")]
        public int Elevation { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [XmlElement(ElementName = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        [XmlElement(ElementName = "Url")]
        public string Url { get; set; }

        /// <summary>
        /// Scraped volcanoes are saved with Type 1.
        /// </summary>
        public int Type { get; set; }

        public string WebCam { get; set; }

        [Ignore]
        public string ActivityType { get; set; }

        [Ignore]
        public string Region { get; set; }

        [Ignore]
        public string ReportPeriod { get; set; }

        /// <summary>
        /// Derived only from Description; the setter ignores the value.
        /// </summary>
        [Ignore]
        public string Status
        {
            get { 
                if (!String.IsNullOrEmpty(Description))
                    return "Active This Week";
                else
                    return "Potentially Active";
            }
            private set {

            }
        }

        [Ignore]
        public VaacRecordItem LatestVaacRecord { get; set; }

        public override string ToString()
        {
            return this.Name;
        }

		/// <summary>
		/// Shared reference point for GetDistance; callers must set it before sorting or measuring.
		/// </summary>
		public static double CurrentLatitude;
		public static double CurrentLongitude;

		public double GetDistance()
        {
			return DistanceHelper.GetDistance(Volcano.CurrentLatitude, Volcano.CurrentLongitude, this.Latitude, this.Longitude);
        }
    }
}
