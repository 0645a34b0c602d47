/*
 * Agent job step settings, with the job referenced by a string identifier.
 */
using System;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class ExecuteAgentJobTask : MaintenanceTask
    {
        public string AgentJobId;
    }
}
