/*
 * Shapes of the SO2 answers SO2Repository reads: a region with its highest level, last report date
 * and past-week detection, and one timed record's level and detection.
 */
using System;

namespace VolcanoService.DataContracts
{
    public class SO2RegionResponse
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int HighestLevel { get; set; }
        public DateTime LastReportDate { get; set; }
        public bool DetectedSO2InPastWeek { get; set; }
    }

    public class SO2RecordResponse
    {
        public int Id { get; set; }
        public int Level { get; set; }
        public DateTime Time_UTC { get; set; }
        public bool SO2Detected { get; set; }
    }
}
