/*
 * Statistics update settings: the target, the scan type, and an integer sample value.
 */
using System;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class UpdateStatisticsTask : MaintenanceTask
    {
        public DtsStatisticsTarget UpdateType;
        public DtsStatisticsScanType UpdateScanType;
        public int UpdateSampleValue;
    }
}
