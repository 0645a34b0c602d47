/*
 * T-SQL step settings: the statement text and an unsigned timeout, which can never be negative.
 */
using System;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class ExecuteTsqlTask : MaintenanceTask
    {
        public string SqlStatement;
        public uint TimeOut;
    }
}
