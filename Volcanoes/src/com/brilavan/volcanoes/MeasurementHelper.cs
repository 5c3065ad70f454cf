/*
 * Picks the display text for the distance unit: miles by default, kilometers when DistanceHelper
 * reports metric units, and nautical miles whenever the flag is set, because that check runs last
 * and overrides both.
 */
using System;
using com.brilavan.utils;

namespace com.brilavan.volcanoes
{
    public static class MeasurementHelper
    {
        public static string GetCurrentMeasurementUnitAsText(bool useNauticalmiles)
        {
            string strMeasure = MyApplication.AppContext.GetString(Resource.String.MeasurementUnitMiles);
            if (BrilaVan.Utils.DistanceHelper.GetMeasurementUnits() == BrilaVan.Utils.MeasurementUnitsEnum.Metric)
                strMeasure = MyApplication.AppContext.Resources.GetString(Resource.String.MeasurementUnitKiloMeters);
            if (useNauticalmiles)
                strMeasure = MyApplication.AppContext.Resources.GetString(Resource.String.MeasurementUnitNauticalmiles);
            return strMeasure;
        }
    }
}
