/*
 * Small Android helpers tied to the application context: a localized name for the active distance
 * unit, drawable loading across API levels, and localized length text.
 */
using System;
using Android.Graphics.Drawables;
using Android.OS;
using BrilaVan.Utils;
using com.brilavan.utils;

namespace com.brilavan.volcanoes.Helpers
{
    public class MainHelper
    {
        public static string GetCurrentMeasurement()
        {
            var result = MyApplication.AppContext.GetString(Resource.String.StatuteMiles);
            if (DistanceHelper.GetMeasurementUnits() == MeasurementUnitsEnum.Metric)
            {
                result = MyApplication.AppContext.Resources.GetString(Resource.String.Metric);
            }
            // Checked last, so nautical miles wins over metric, and metric wins over statute
            // miles.
            if (MapFragment.UseNauticalMiles)
            {
                result = MyApplication.AppContext.Resources.GetString(Resource.String.NauticalMiles);
            }

            return result;
        }

        public static Drawable GetDrawable(int id)
        {
            // Context.GetDrawable exists from Lollipop on, so older versions go through Resources
            // instead.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                return MyApplication.AppContext.GetDrawable(id);
            }
            else
            {
                return MyApplication.AppContext.Resources.GetDrawable(id);
            }
        }

        public static string GetLengthInCurrentMeasurementUnitsAsText(int value)
        {
            var result = DistanceHelper.LengthInCurrentMeasurementUnitsAsText(value);
            // The unit abbreviations from DistanceHelper are swapped for localized words, feet
            // before meters.
            result = result.Replace("ft", MyApplication.AppContext.Resources.GetString(Resource.String.feet));
            result = result.Replace("m", MyApplication.AppContext.Resources.GetString(Resource.String.meters));
            return result;
        }
    }
}
