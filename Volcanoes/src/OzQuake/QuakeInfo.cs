using System;

namespace OzQuake
{
    /// <summary>
    /// A quake as the map shows it.
    /// </summary>
    public class QuakeInfo
    {
        public int Depth { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Magnitude { get; set; }
        public string Name { get; set; }
        public string Link { get; set; }
        public DateTime TimeUtc { get; set; }
    }
}
