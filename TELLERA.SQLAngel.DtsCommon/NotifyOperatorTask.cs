/*
 * Notification step settings: recipient operators, message, subject and a profile name; the
 * recipient list starts empty.
 */
using System;
using System.Collections.Generic;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class NotifyOperatorTask : MaintenanceTask
    {
        public List<string> Operators = new List<string>();
        public string Message;
        public string Profile;
        public string Subject;
    }
}
