/*
 * Scan choices for a statistics update, from a full scan to the default.
 */
namespace TELLERA.SQLAngel.DtsCommon
{
    public enum DtsStatisticsScanType
    {
        FullScan,
        Resample,
        Percent,
        Rows,
        Default
    }
}
