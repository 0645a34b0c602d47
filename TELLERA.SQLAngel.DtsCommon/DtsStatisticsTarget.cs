/*
 * Selects whether column, index, or all statistics are updated.
 */
namespace TELLERA.SQLAngel.DtsCommon
{
    public enum DtsStatisticsTarget
    {
        Column,
        Index,
        All
    }
}
