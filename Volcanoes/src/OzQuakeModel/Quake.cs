using System;
using System.Collections.Generic;

namespace OzQuakeModel
{
    /// <summary>
    /// A quake as the seismic feed sends it.
    /// </summary>
    public class Quake
    {
        public string Name { get; set; }
        public string Link { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Magnitude { get; set; }
        public double DepthKm { get; set; }
        public DateTime DateAndTimeUTC { get; set; }
    }

    /// <summary>
    /// A watched place sent with the advanced search; Distance is in kilometres.
    /// </summary>
    public class MyPlace
    {
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Distance { get; set; }
        public int Magnitude { get; set; }
    }

    public class AdvancedSearchResult
    {
        public List<Quake> List { get; set; }
    }
}
