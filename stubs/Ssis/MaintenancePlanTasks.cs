// Stand-in for the SQL Server maintenance plan tasks and the Execute SQL task, which no registry
// serves: the task classes and their settings, as the plan parser reads them. The enums that the
// served SMO package lacks take the names that the plan's XML carries.
using System;
using System.Collections;
using Microsoft.SqlServer.Management.Smo;

namespace Microsoft.SqlServer.Management.DatabaseMaintenance
{
    public enum DatabaseSelection { None, All, System, User, Specific }

    public enum DestinationType { Auto, Manual }

    /// <summary>Negative-based: the parser shifts the values by one.</summary>
    public enum ObjectType { TableView = -1, Table = 0, View = 1, Invalid = 2 }

    public enum TableSelection { All, Specific, None }

    public enum TimeUnitType { Day, Week, Month, Year, Hour }

    public enum FileType { FileBackup, FileReport }

    public enum ActionForExistingBackups { Append, Overwrite }

    public interface ITaskDescriptionInterface
    {
        string[] Description { get; }
    }

    public abstract class DatabaseMaintenanceBaseTask : ITaskDescriptionInterface
    {
        public string TaskName { get; set; }
        public string TaskConnectionName { get; set; }
        public string LocalConnectionForLogging { get; set; }
        public DatabaseSelection DatabaseSelectionType { get; set; }
        public TableSelection TableSelectionType { get; set; }
        public ObjectType ObjectTypeSelection { get; set; }
        public ArrayList SelectedDatabases { get; set; }
        public ArrayList SelectedTables { get; set; }
        public string[] Description { get; set; } = new string[0];
    }

    public class DbMaintenanceBackupTask : DatabaseMaintenanceBaseTask
    {
        public BackupActionType BackupAction { get; set; }
        public bool BackupIsIncremental { get; set; }
        public string DestinationAutoFolderPath { get; set; }
        public DestinationType DestinationCreationType { get; set; }
        public ArrayList DestinationManualList { get; set; }
        public ActionForExistingBackups ExistingBackupsAction { get; set; }
        public bool VerifyIntegrity { get; set; }
        public bool UseExpiration { get; set; }
        public DateTime ExpireDate { get; set; }
        public int RetainDays { get; set; }
        public BackupCompressionOptions BackupCompressionOption { get; set; }
        public bool IsBackupEncrypted { get; set; }
        public BackupEncryptionAlgorithm BackupEncryptionAlgorithm { get; set; }
        public BackupEncryptorType BackupEncryptorType { get; set; }
        public string BackupEncryptorName { get; set; }
    }

    public class DbMaintenanceCheckIntegrityTask : DatabaseMaintenanceBaseTask
    {
        public bool IncludeIndexes { get; set; }
    }

    public class DbMaintenanceExecuteAgentJobTask : DatabaseMaintenanceBaseTask
    {
        public string AgentJobId { get; set; }
    }

    /// <summary>Readable as an Execute SQL task, which holds its statement and timeout.</summary>
    public class DbMaintenanceTSQLExecuteTask : Dts.Tasks.ExecuteSQLTask.ExecuteSQLTask
    {
    }

    public class DbMaintenanceHistoryCleanupTask : DatabaseMaintenanceBaseTask
    {
        public TimeUnitType OlderThanTimeUnitType { get; set; }
        public int OlderThanTimeUnits { get; set; }
        public bool RemoveBackupRestorHistory { get; set; }
        public bool RemoveSqlAgentHistory { get; set; }
        public bool RemoveDbMaintHistory { get; set; }
    }

    public class DbMaintenanceFileCleanupTask : DatabaseMaintenanceBaseTask
    {
        public FileType FileTypeSelected { get; set; }
        public string FolderPath { get; set; }
        public string FileExtension { get; set; }
        public bool CleanSubFolders { get; set; }
        public bool DeleteSpecificFile { get; set; }
        public string FilePath { get; set; }
        public bool AgeBased { get; set; }
        public TimeUnitType OlderThanTimeUnitType { get; set; }
        public int OlderThanTimeUnits { get; set; }
    }

    public class DbMaintenanceNotifyOperatorTask : DatabaseMaintenanceBaseTask
    {
        public string Message { get; set; }
        public string Profile { get; set; }
        public ArrayList OperatorNotify { get; set; }
        public string Subject { get; set; }
    }

    public class DbMaintenanceReindexTask : DatabaseMaintenanceBaseTask
    {
        public bool ReindexWithOriginalAmount { get; set; }
        public int ReindexPercentage { get; set; }
        public bool AdvKeepOnline { get; set; }
        public bool AdvSortInTempdb { get; set; }
    }

    public class DbMaintenanceDefragmentIndexTask : DatabaseMaintenanceBaseTask
    {
        public bool CompactLargeObjects { get; set; }
    }

    public class DbMaintenanceShrinkTask : DatabaseMaintenanceBaseTask
    {
        public bool ReturnFreedSpace { get; set; }
        public int PercentLimit { get; set; }
        public int DatabaseSizeLimit { get; set; }
    }

    public class DbMaintenanceUpdateStatisticsTask : DatabaseMaintenanceBaseTask
    {
        public StatisticsTarget UpdateType { get; set; }
        public StatisticsScanType UpdateScanType { get; set; }
        public int UpdateSampleValue { get; set; }
    }

    public class ReportingTask : DatabaseMaintenanceBaseTask
    {
        public bool GenerateTextReport { get; set; }
        public bool CreateNewFile { get; set; }
        public string Path { get; set; }
        public bool EmailReport { get; set; }
        public string OperatorName { get; set; }
    }
}

namespace Microsoft.SqlServer.Dts.Tasks.ExecuteSQLTask
{
    public class ExecuteSQLTask : Management.DatabaseMaintenance.DatabaseMaintenanceBaseTask
    {
        public string SqlStatementSource { get; set; }
        public uint TimeOut { get; set; }
    }
}
