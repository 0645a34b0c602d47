/*
 * History cleanup settings: an age given as a count plus a unit, and flags for which kinds of
 * history to remove.
 */
using System;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class HistoryCleanupTask : MaintenanceTask
    {
        public DtsTimeUnitType OlderThanTimeUnitType;
        public int OlderThanTimeUnits;
        public bool RemoveBackupRestorHistory;
        public bool RemoveSqlAgentHistory;
        public bool RemoveDbMaintHistory;
    }
}
