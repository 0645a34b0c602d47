/*
 * Abstract base for every maintenance step, holding the database and table selection that the
 * steps share; each XmlInclude below registers a subclass so XmlSerializer can round-trip a
 * DtsTaskHost.Task of any listed type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TELLERA.SQLAngel.DtsCommon
{
    /// <summary>
    /// A new subclass that is not listed here fails when serialized through a MaintenanceTask
    /// field.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(BackupTask))]
    [XmlInclude(typeof(CheckDbIntegrityTask))]
    [XmlInclude(typeof(ExecuteAgentJobTask))]
    [XmlInclude(typeof(ExecuteTsqlTask))]
    [XmlInclude(typeof(HistoryCleanupTask))]
    [XmlInclude(typeof(FileCleanupTask))]
    [XmlInclude(typeof(NotifyOperatorTask))]
    [XmlInclude(typeof(ReindexTask))]
    [XmlInclude(typeof(DefragmentIndexTask))]
    [XmlInclude(typeof(ShrinkTask))]
    [XmlInclude(typeof(UpdateStatisticsTask))]
    [XmlInclude(typeof(DtsReportingTask))]
    public abstract class MaintenanceTask
    {
        /// <summary>
        /// Description is a list of lines, not a single string.
        /// </summary>
        public List<string> Description = new List<string>();
        public string Name;
        public string TaskConnectionName;
        public List<string> SelectedDatabases = new List<string>();
        public DtsDatabaseSelection DatabaseSelectionType;
        public List<string> SelectedTables = new List<string>();
        public DtsTableSelection TableSelectionType;
        public DtsObjectType ObjectTypeSelection;
        public string LocalConnectionForLogging;
    }
}
