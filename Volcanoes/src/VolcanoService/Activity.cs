/*
 * A volcano's entry in the weekly activity report: name, description, activity type, report period
 * and region, with its position held as a separate Coordinate of latitude and longitude.
 */
namespace VolcanoService
{
    /// <summary>
    /// A volcano in the weekly activity report.
    /// </summary>
    public class Activity
    {
        public string Volcano { get; set; }
        public string Description { get; set; }
        public Coordinate Coordinate { get; set; }
        public string ActivityType { get; set; }
        public string ReportPeriod { get; set; }
        public string Region { get; set; }
    }

    public class Coordinate
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
