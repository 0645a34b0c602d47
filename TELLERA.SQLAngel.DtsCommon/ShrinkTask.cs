/*
 * Shrink step settings: whether to return freed space, and two integer limits.
 */
using System;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class ShrinkTask : MaintenanceTask
    {
        public bool ReturnFreedSpace;
        public int PercentLimit;
        public int DatabaseSizeLimit;
    }
}
