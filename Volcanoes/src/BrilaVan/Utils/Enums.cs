/*
 * Declares two enums: one names six kinds of service request, the other picks metric or imperial
 * units.
 */
using System;

namespace BrilaVan.Utils
{
    
    public enum UrlType
    {
        Map,
        Elevation,
        Geocoding,
        ReverseGeocoding,
        Places, 
        TimeZone
    }

    public enum MeasurementUnitsEnum
    {
        Metric,
        Imperial
    }
}
