/*
 * Converts SQL Server maintenance plan task objects into the program's own task model, with one
 * ParseTask overload for each supported task type. Each overload creates a new target object and
 * calls FillBaseProperties to copy the fields that all maintenance tasks share. It then copies or
 * converts its own type-specific fields. Enum-like values pass through DtsHelper conversion
 * methods, ArrayList values pass through ArrayListAsStringEnumerable, and plain values are
 * assigned directly. The parser holds no state except the helper, so the overloads can be called
 * in any order and repeated freely.
 */
using System.Diagnostics.CodeAnalysis;
using TELLERA.SQLAngel.DtsCommon;
using Microsoft.SqlServer.Management.DatabaseMaintenance;

namespace TELLERA.SQLAngel.DtsBase
{
    using Microsoft.SqlServer.Dts.Tasks.ExecuteSQLTask;

    /// <summary>
    /// Parser of maintenance task (only tasks of maintenance plan are supported).
    /// </summary>
    /// <remarks>
    /// We can't simply parse all parameters from particular task object, because 
    /// they are stored as properties in task object.
    /// To obtain those parameters an object accessor from <see cref="Microsoft.SqlServer.Dts.Runtime.TaskHost.InnerObject"/> should be used.
    /// </remarks>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "by design")]
    internal class MaintenanceTaskParser
    {
        /// <summary>
        /// Supplies every enum and list conversion used by the overloads below; it is set once in
        /// the constructor and only read afterwards.
        /// </summary>
        private readonly DtsHelper _dtsHelper;

        /// <summary>
        /// The helper is stored without a null check, so a null helper surfaces only when the first
        /// conversion is attempted inside a ParseTask call.
        /// </summary>
        public MaintenanceTaskParser(DtsHelper dtsHelper)
        {
            _dtsHelper = dtsHelper;
        }

        /// <summary>
        /// Copies the fields shared by all maintenance tasks. The target lists are appended to
        /// rather than replaced, so the target is expected to be freshly constructed, as every
        /// overload here does just before calling this.
        /// </summary>
        private void FillBaseProperties(MaintenanceTask task, DatabaseMaintenanceBaseTask baseTask)
        {
            task.Name = baseTask.TaskName;
            task.TaskConnectionName = baseTask.TaskConnectionName;
            task.LocalConnectionForLogging = baseTask.LocalConnectionForLogging;
            // The three selection values belong to the maintenance library's own types, so they
            // are mapped through the helper instead of being assigned directly.
            task.DatabaseSelectionType = _dtsHelper.ToDtsDatabaseSelection(baseTask.DatabaseSelectionType);
            task.TableSelectionType = _dtsHelper.ToDtsTableSelection(baseTask.TableSelectionType);
            task.ObjectTypeSelection = _dtsHelper.ToDtsObjectType(baseTask.ObjectTypeSelection);
            // The source lists may be null; in that case the target list is left as the new task
            // constructed it.
            if (baseTask.SelectedDatabases != null)
            {
                task.SelectedDatabases.AddRange(_dtsHelper.ArrayListAsStringEnumerable(baseTask.SelectedDatabases));
            }
            if (baseTask.SelectedTables != null)
            {
                task.SelectedTables.AddRange(_dtsHelper.ArrayListAsStringEnumerable(baseTask.SelectedTables));
            }
            // Only tasks that implement ITaskDescriptionInterface contribute descriptions; for
            // other task types, Description is left untouched.
            var descriptionTask = baseTask as ITaskDescriptionInterface;
            if (descriptionTask != null)
            {
                foreach (var description in descriptionTask.Description)
                {
                    // Null or empty description entries are dropped, so a source of {"a", "", "b"}
                    // yields exactly two entries.
                    if (string.IsNullOrEmpty(description))
                    {
                        continue;
                    }
                    task.Description.Add(description);
                }
            }
        }

        /// <summary>
        /// Virtual, so a subclass can replace the backup mapping; PackageParser calls it through
        /// the same overload and would pick up the override.
        /// </summary>
        public virtual BackupTask ParseTask(DbMaintenanceBackupTask baseTask)
        {
            BackupTask task = new BackupTask();
            FillBaseProperties(task, baseTask);
            task.BackupAction = _dtsHelper.ToDtsBackupActionType(baseTask.BackupAction);
            task.BackupIsIncremental = baseTask.BackupIsIncremental;
            task.DestinationAutoFolderPath = baseTask.DestinationAutoFolderPath;
            task.DestinationCreationType = _dtsHelper.ToDtsDestinationType(baseTask.DestinationCreationType);
            // The manual destination list is copied only when present. ExpireDate and RetainDays
            // are copied whatever UseExpiration holds, leaving their interpretation to the
            // consumer.
            if (baseTask.DestinationManualList != null)
            {
                task.DestinationManualList.AddRange(_dtsHelper.ArrayListAsStringEnumerable(baseTask.DestinationManualList));
            }
            task.ExistingBackupsAction = _dtsHelper.ToDtsActionForExistingBackups(baseTask.ExistingBackupsAction);
            task.VerifyIntegrity = baseTask.VerifyIntegrity;
            task.UseExpiration = baseTask.UseExpiration;
            task.ExpireDate = baseTask.ExpireDate;
            task.RetainDays = baseTask.RetainDays;
            return task;
        }

        public CheckDbIntegrityTask ParseTask(DbMaintenanceCheckIntegrityTask baseTask)
        {
            CheckDbIntegrityTask task = new CheckDbIntegrityTask();
            FillBaseProperties(task, baseTask);
            task.IncludeIndexes = baseTask.IncludeIndexes;
            return task;
        }

        public ExecuteAgentJobTask ParseTask(DbMaintenanceExecuteAgentJobTask baseTask)
        {
            ExecuteAgentJobTask task = new ExecuteAgentJobTask();
            FillBaseProperties(task, baseTask);
            task.AgentJobId = baseTask.AgentJobId;
            return task;
        }

        public ExecuteTsqlTask ParseTask(DbMaintenanceTSQLExecuteTask baseTask)
        {
            ExecuteTsqlTask task = new ExecuteTsqlTask();
            FillBaseProperties(task, baseTask);
            // Both values are read through an explicit cast to ExecuteSQLTask. If the runtime
            // object is not of that type, the cast throws InvalidCastException, which
            // PackageParser catches and logs for this task.
            task.SqlStatement = ((ExecuteSQLTask)baseTask).SqlStatementSource;
            task.TimeOut = ((ExecuteSQLTask)baseTask).TimeOut;
            return task;
        }

        public HistoryCleanupTask ParseTask(DbMaintenanceHistoryCleanupTask baseTask)
        {
            HistoryCleanupTask task = new HistoryCleanupTask();
            FillBaseProperties(task, baseTask);
            // The unit is converted and the count is copied unchanged, so the pair together
            // expresses the age threshold, for example unit U with 4 units meaning older than four
            // U.
            task.OlderThanTimeUnitType = _dtsHelper.ToDtsTimeUnitType(baseTask.OlderThanTimeUnitType);
            task.OlderThanTimeUnits = baseTask.OlderThanTimeUnits;
            task.RemoveBackupRestorHistory = baseTask.RemoveBackupRestorHistory;
            task.RemoveSqlAgentHistory = baseTask.RemoveSqlAgentHistory;
            task.RemoveDbMaintHistory = baseTask.RemoveDbMaintHistory;
            return task;
        }

        public FileCleanupTask ParseTask(DbMaintenanceFileCleanupTask baseTask)
        {
            FileCleanupTask task = new FileCleanupTask();
            FillBaseProperties(task, baseTask);
            // The file type is converted; the folder, extension and specific-path fields are all
            // copied together, leaving the choice between them to DeleteSpecificFile and the
            // consumer.
            task.FileTypeSelected = _dtsHelper.ToDtsFileType(baseTask.FileTypeSelected);
            task.FolderPath = baseTask.FolderPath;
            task.FileExtension = baseTask.FileExtension;
            task.CleanSubFolders = baseTask.CleanSubFolders;
            task.DeleteSpecificFile = baseTask.DeleteSpecificFile;
            task.FilePath = baseTask.FilePath;
            task.AgeBased = baseTask.AgeBased;
            task.OlderThanTimeUnitType = _dtsHelper.ToDtsTimeUnitType(baseTask.OlderThanTimeUnitType);
            task.OlderThanTimeUnits = baseTask.OlderThanTimeUnits;
            return task;
        }

        public virtual NotifyOperatorTask ParseTask(DbMaintenanceNotifyOperatorTask baseTask)
        {
            NotifyOperatorTask task = new NotifyOperatorTask();
            FillBaseProperties(task, baseTask);
            task.Message = baseTask.Message;
            task.Profile = baseTask.Profile;
            // Operators are appended from OperatorNotify through the helper. Any exception raised
            // anywhere in an overload reaches PackageParser's catch, which logs it and leaves the
            // host without a task.
            task.Operators.AddRange(_dtsHelper.ArrayListAsStringEnumerable(baseTask.OperatorNotify));
            return task;
        }

        public ReindexTask ParseTask(DbMaintenanceReindexTask baseTask)
        {
            ReindexTask task = new ReindexTask();
            FillBaseProperties(task, baseTask);
            task.ReindexWithOriginalAmount = baseTask.ReindexWithOriginalAmount;
            task.ReindexPercentage = baseTask.ReindexPercentage;
            task.AdvKeepOnline = baseTask.AdvKeepOnline;
            task.AdvSortInTempdb = baseTask.AdvSortInTempdb;
            return task;
        }

        public DefragmentIndexTask ParseTask(DbMaintenanceDefragmentIndexTask baseTask)
        {
            DefragmentIndexTask task = new DefragmentIndexTask();
            FillBaseProperties(task, baseTask);
            task.CompactLargeObjects = baseTask.CompactLargeObjects;
            return task;
        }

        public ShrinkTask ParseTask(DbMaintenanceShrinkTask baseTask)
        {
            ShrinkTask task = new ShrinkTask();
            FillBaseProperties(task, baseTask);
            task.ReturnFreedSpace = baseTask.ReturnFreedSpace;
            task.PercentLimit = baseTask.PercentLimit;
            task.DatabaseSizeLimit = baseTask.DatabaseSizeLimit;
            return task;
        }

        public UpdateStatisticsTask ParseTask(DbMaintenanceUpdateStatisticsTask baseTask)
        {
            UpdateStatisticsTask task = new UpdateStatisticsTask();
            FillBaseProperties(task, baseTask);
            // The statistics target and scan type are converted, while UpdateSampleValue is copied
            // as a raw number alongside them.
            task.UpdateType = _dtsHelper.ToDtsStatisticsTarget(baseTask.UpdateType);
            task.UpdateScanType = _dtsHelper.ToDtsStatisticsScanType(baseTask.UpdateScanType);
            task.UpdateSampleValue = baseTask.UpdateSampleValue;
            return task;
        }

        /// <summary>
        /// Maps the library's ReportingTask to the local DtsReportingTask; OperatorName is stored
        /// under the shorter name Operator.
        /// </summary>
        public DtsReportingTask ParseTask(ReportingTask baseTask)
        {
            DtsReportingTask task = new DtsReportingTask();
            FillBaseProperties(task, baseTask);
            task.GenerateTextReport = baseTask.GenerateTextReport;
            task.CreateNewFile = baseTask.CreateNewFile;
            task.Path = baseTask.Path;
            task.EmailReport = baseTask.EmailReport;
            task.Operator = baseTask.OperatorName;
            return task;
        }
    }
}
