using System;
using System.Collections.Generic;
using System.Globalization;

namespace BrilaVan.Utils
{
    /// <summary>
    /// Distances are kept in kilometres and shown in nautical miles, kilometres or statute miles.
    /// </summary>
    public static class DistanceHelper
    {
        const double EarthRadiusKm = 6371.0;
        const double KmPerStatuteMile = 1.609344;
        const double KmPerNauticalMile = 1.852;
        const double MetresPerFoot = 0.3048;

        /// <summary>
        /// The "all distances" alert choice, stored in Location.Distance like any other preset.
        /// </summary>
        public const int AllDistances = 20000;

        /// <summary>
        /// Alert-distance presets in the current unit; Distances gives them as whole kilometres.
        /// </summary>
        static readonly int[] DistancePresets = { 10, 25, 50, 100, 250, 500 };

        public static double GetDistanceHaversineKm(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = ToRadians(lat2 - lat1);
            double dLon = ToRadians(lon2 - lon1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return EarthRadiusKm * c;
        }

        /// <summary>
        /// Kilometres between the two points.
        /// </summary>
        public static double GetDistance(double lat1, double lon1, double lat2, double lon2)
        {
            return GetDistanceHaversineKm(lat1, lon1, lat2, lon2);
        }

        public static MeasurementUnitsEnum GetMeasurementUnits()
        {
            return RegionInfo.CurrentRegion.IsMetric ? MeasurementUnitsEnum.Metric : MeasurementUnitsEnum.Imperial;
        }

        /// <summary>
        /// Converts kilometres to nautical miles when useNauticalMiles is set, else to kilometres
        /// or statute miles by the device's region.
        /// </summary>
        public static void CurrentMeasurementUnit(bool useNauticalMiles, double km, ref double result)
        {
            result = km / KmPerCurrentUnit(useNauticalMiles);
        }

        public static double DistanceInKmFromCurrentMeasurementUnits(bool useNauticalMiles, double value)
        {
            return value * KmPerCurrentUnit(useNauticalMiles);
        }

        /// <summary>
        /// "1,234 m" in metric regions, else the length in feet, e.g. "4,049 ft".
        /// </summary>
        public static string LengthInCurrentMeasurementUnitsAsText(int metres)
        {
            if (GetMeasurementUnits() == MeasurementUnitsEnum.Metric)
                return string.Format("{0:n0} m", metres);
            return string.Format("{0:n0} ft", Math.Round(metres / MetresPerFoot));
        }

        /// <summary>
        /// The presets in round numbers of the current unit as whole kilometres, then AllDistances.
        /// </summary>
        public static List<int> Distances(bool useNauticalMiles)
        {
            var result = new List<int>();
            foreach (var preset in DistancePresets)
            {
                result.Add((int)Math.Round(DistanceInKmFromCurrentMeasurementUnits(useNauticalMiles, preset)));
            }
            result.Add(AllDistances);
            return result;
        }

        /// <summary>
        /// E.g. "100 km" + suffix, "54 nmi" + suffix or "62 mi" + suffix; "All Distances" for
        /// AllDistances.
        /// </summary>
        public static string DistanceText(int km, bool useNauticalMiles, string suffix)
        {
            if (km == AllDistances)
                return "All Distances";

            double value = 0;
            CurrentMeasurementUnit(useNauticalMiles, km, ref value);
            return ((int)Math.Round(value)).ToString(CultureInfo.InvariantCulture) + " " + UnitText(useNauticalMiles) + suffix;
        }

        static double KmPerCurrentUnit(bool useNauticalMiles)
        {
            if (useNauticalMiles)
                return KmPerNauticalMile;
            if (GetMeasurementUnits() == MeasurementUnitsEnum.Metric)
                return 1;
            return KmPerStatuteMile;
        }

        static string UnitText(bool useNauticalMiles)
        {
            if (useNauticalMiles)
                return "nmi";
            if (GetMeasurementUnits() == MeasurementUnitsEnum.Metric)
                return "km";
            return "mi";
        }

        static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}
