/*
 * Index defragmentation step settings, adding only a flag for compacting large objects.
 */
using System;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class DefragmentIndexTask : MaintenanceTask
    {
        public bool CompactLargeObjects;
    }
}
