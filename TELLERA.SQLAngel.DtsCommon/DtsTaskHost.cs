/*
 * Wraps one maintenance task so it can sit among package steps.
 */
using System;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class DtsTaskHost : DtsExecutable
    {
        public MaintenanceTask Task;
    }
}
