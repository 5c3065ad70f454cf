/*
 * Lists the AlertLevel values, gives each localized display text through GetText, and maps levels
 * to and from positions in that list. Enum.GetValues orders by underlying value, so index 0 is
 * NoAlerts and index 4 is Red.
 */
using System.Collections.Generic;
using System.Linq;
using BrilaVan.Utils;
using Volcanoes.DataContracts;

namespace Volcanoes.Shared.iOS
{
    public class AlertLevelHelper
    {
        public static List<AlertLevel> AlertLevels => ((AlertLevel[])System.Enum.GetValues(typeof(AlertLevel))).ToList();

        public static string AlertLevelText(AlertLevel level)
        {
            switch (level)
            {
                case AlertLevel.Red: return "Red only".GetText();             //alert level 4
                case AlertLevel.OrangeAndAbove: return "Orange and above".GetText();    //alert level 3
                case AlertLevel.YellowAndAbove: return "Yellow and above".GetText();    //alert level 2
                case AlertLevel.AllAlerts: return "All Alerts".GetText();            //alert level 1
                case AlertLevel.NoAlerts: return "No Alerts".GetText();            //alert level 0
                // Reached only for values outside the five declared ones, such as a cast integer.
                default: return string.Empty;
            }
        }

        public static int AlertLevelIndex(AlertLevel level)
        {
            return AlertLevels.IndexOf(level);
        }

        public static AlertLevel AlertLevelByIndex(int idx)
        {
            // Any out-of-range index falls back to Red rather than failing.
            if (idx < 0 || idx >= AlertLevels.Count)
                return AlertLevel.Red;

            return AlertLevels[idx];
        }

    }
}
