/*
 * Report step settings: an optional text report file at Path and an optional emailed report to
 * Operator.
 */
using System;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class DtsReportingTask : MaintenanceTask
    {
        public bool GenerateTextReport;
        public bool CreateNewFile;
        public string Path;
        public bool EmailReport;
        public string Operator;
    }
}
