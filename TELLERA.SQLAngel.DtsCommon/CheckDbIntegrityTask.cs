/*
 * Integrity-check step settings, adding only a flag for including indexes.
 */
using System;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class CheckDbIntegrityTask : MaintenanceTask
    {
        public bool IncludeIndexes;
    }
}
