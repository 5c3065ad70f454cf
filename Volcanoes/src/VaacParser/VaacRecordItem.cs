/*
 * Holds one ash advisory: volcano, area, sources and aviation colour code, its position as
 * PsnCoord, and four ash-cloud outlines as LatLon lists. MapFragment picks a volcano's icon from
 * AviationColorCode and draws the four outlines in order: observed, then 6, 12 and 18 hours.
 */
using System;
using System.Collections.Generic;

namespace VaacParser
{
    /// <summary>
    /// A volcanic ash advisory as the alert server sends it.
    /// </summary>
    public class VaacRecordItem
    {
        public string ObjectId { get; set; }
        public DateTime Received { get; set; }
        public string Volcano { get; set; }
        public string Area { get; set; }
        public string Rmk { get; set; }
        public string VA { get; set; }
        public LatLon PsnCoord { get; set; }
        public string AviationColorCode { get; set; }
        public string EruptionDetails { get; set; }
        public string Vaac { get; set; }
        public string InfoSource { get; set; }
        public string Data { get; set; }
        /// <summary>
        /// The four outlines start as empty lists, so a record built without them has no points
        /// rather than null.
        /// </summary>
        public List<LatLon> ObsVaCldArea { get; set; } = new List<LatLon>();
        public List<LatLon> ObsVaCld6HrsArea { get; set; } = new List<LatLon>();
        public List<LatLon> ObsVaCld12HrsArea { get; set; } = new List<LatLon>();
        public List<LatLon> ObsVaCld18HrsArea { get; set; } = new List<LatLon>();
    }

    public class LatLon
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
