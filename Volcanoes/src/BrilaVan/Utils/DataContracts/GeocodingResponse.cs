/*
 * Nested classes mirror the geocoding JSON: RootObject.results lists Result entries, each with
 * formatted_address and geometry.location holding lat and lng.
 */
using System.Collections.Generic;

namespace BrilaVan.Utils.DataContracts
{
    /// <summary>
    /// The fields of the geocoding answer that GeocodingHelper reads.
    /// </summary>
    public class GeocodingResponse
    {
        public class Location
        {
            public double lat { get; set; }
            public double lng { get; set; }
        }

        public class Geometry
        {
            public Location location { get; set; }
        }

        public class Result
        {
            public string formatted_address { get; set; }
            public Geometry geometry { get; set; }
        }

        /// <summary>
        /// The type the whole answer is read into; the lowercase property names follow the answer's
        /// keys.
        /// </summary>
        public class RootObject
        {
            public List<Result> results { get; set; }
        }
    }
}
