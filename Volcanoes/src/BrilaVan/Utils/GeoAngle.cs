/*
 * Splits a decimal angle into a sign, degrees, minutes, seconds and milliseconds, and formats it
 * as a degrees-minutes-seconds string. FromDouble fills every field. The ToString overloads read
 * only Degrees, Minutes, SecondsF and IsNegative, and show the sign either as a leading minus or
 * as a hemisphere letter.
 */
using System;
namespace BrilaVan.Utils
{
    public class GeoAngle
    {
        public bool IsNegative { get; set; }
        public int Degrees { get; set; }
        public int Minutes { get; set; }
        public int Seconds { get; set; }
        public int Milliseconds { get; set; }
        public double SecondsF { get; set; }


        public static GeoAngle FromDouble(double angleInDegrees)
        {
            // Wraps the angle into the range -180..180 by whole turns; for example, -190.5 becomes
            // 169.5.
            for (; angleInDegrees < -180; angleInDegrees += 360) ;
            for (; angleInDegrees > 180; angleInDegrees -= 360) ;

            var result = new GeoAngle();
            result.IsNegative = angleInDegrees < 0;
            angleInDegrees = Math.Abs(angleInDegrees);
            result.Degrees = (int)Math.Floor(angleInDegrees);

            var delta = angleInDegrees - result.Degrees;
            // Whole arc-seconds in the fractional degree, always below 3600: for 169.5, a delta of
            // 0.5 gives 1800, so Seconds is 0 and Minutes is 30.
            var seconds = (int)Math.Floor(3600.0 * delta);

            result.Seconds = seconds % 60;
            result.Minutes = (int)Math.Floor(seconds / 60.0);

            delta = delta * 3600.0 - seconds;
            // The remaining fraction of a second, truncated to whole milliseconds.
            result.Milliseconds = (int)(1000.0 * delta);

            result.SecondsF = result.Seconds + result.Milliseconds / 1000.0;

            return result;
        }

        public enum CoordType
        {
            Latitude,
            Longitude
        }

        private static string GetFormatWithPrecision(int precision)
        {
            // Builds a composite format: with precision 3 the seconds part becomes {2:00.000}, and
            // with 0 or less it is {2:00}.
            var format = "{0}°{1:00}'{2:00";
            var posSignFormat = format + "}\"";
            if (precision > 0)
            {
                posSignFormat = format + ".".PadRight(precision + 1, '0') + "}\"";
            }

            return posSignFormat;
        }

        public string ToString(int precision = 3)
        {
            var degrees = IsNegative ? -Degrees : Degrees;
            var posSignFormat = GetFormatWithPrecision(precision);
            return string.Format(posSignFormat, degrees, Minutes, SecondsF);
        }


        public string ToString(CoordType type, int precision = 3)
        {
            var format = GetFormatWithPrecision(precision) + "{3}";
            switch (type)
            {
                case CoordType.Latitude:
                    // Degrees stays unsigned here because the sign is carried by the S or W
                    // letter.
                    return string.Format(format, Degrees, Minutes, SecondsF, IsNegative ? 'S' : 'N');
                case CoordType.Longitude:
                    return string.Format(format, Degrees, Minutes, SecondsF, IsNegative ? 'W' : 'E');
            }
            // Reached only for a type value outside the two enum members, and falls back to the
            // signed form.
            return ToString(precision);
        }

    }
}
