/*
 * Declares the enums, the callback delegate and the read-only interfaces that describe
 * maintenance-plan packages and their tasks, so that DtsPkgParser and its callers work against
 * abstractions rather than a concrete package library. IDtsFactory creates an IDtsApplication,
 * which checks for a package on a server and loads it as an IDtsPackage. The package exposes
 * executables. IDtsSequence groups executables with the precedence constraints that link them, and
 * IDtsTaskHost exposes an inner object. The maintenance task interfaces expose the settings of
 * each task kind on top of a shared base.
 */
using System;
using System.Collections.Generic;

namespace TELLERA.SQLAngel.Service.DtsCommon
{
  #region Enums

  /// <summary>
  /// Receives a message raised while a package is loading; DtsPkgParser passes a method that stores
  /// it in LastError.
  /// </summary>
  public delegate void ErrorCallback(string message);

  public enum DtsActionForExistingBackups
  {
    Append,
    Overwrite
  }

  public enum DtsBackupActionType
  {
    Database,
    Files,
    Log
  }

  public enum DtsBackupCompressionOptions
  {
    On,
    Off,
    Default
  }

  /// <summary>
  /// Values are set explicitly and do not follow declaration order: Expression is 1 and Constraint
  /// is 2, so casts to or from int must use these numbers.
  /// </summary>
  public enum DtsDTSPrecedenceEvalOp
  {
    Constraint = 2,
    Expression = 1,
    ExpressionAndConstraint = 3,
    ExpressionOrConstraint = 4
  }

  public enum DtsDatabaseSelection
  {
    All,
    System,
    User,
    Specific,
    None
  }

  public enum DtsDestinationType
  {
    Auto,
    Manual
  }

  public enum DtsDeviceType
  {
    File,
    LogicalDevice,
    Pipe,
    Tape
  }

  public enum DtsFileType
  {
    FileBackup,
    FileReport
  }

  /// <summary>
  /// Values are pinned from 0 to 3, so casts from int keep this mapping even if members are
  /// reordered.
  /// </summary>
  public enum DtsObjectType
  {
    TableView = 0,
    Table = 1,
    View = 2,
    Invalid = 3
  }

  public enum DtsStatisticsScanType
  {
    FullScan,
    Resample,
    Percent,
    Rows,
    Default
  }

  public enum DtsStatisticsTarget
  {
    Column,
    Index,
    All
  }

  public enum DtsTableSelection
  {
    All,
    Specific,
    None
  }

  public enum DtsTimeUnitType
  {
    Day,
    Week,
    Month,
    Year,
    Hour
  }

  #endregion

  #region Procedural interfaces

  /// <summary>
  /// Settings shared by every maintenance task interface below: the connections, the task name and
  /// the databases and tables it targets; SelectedDatabases and SelectedTables pair with the
  /// selection-type properties.
  /// </summary>
  public interface IDatabaseMaintenanceBaseTask
  {
    string TaskConnectionName { get; }
    string LocalConnectionForLogging { get; }
    string TaskName { get; }
    DtsDatabaseSelection DatabaseSelectionType { get; }
    DtsTableSelection TableSelectionType { get; }
    DtsObjectType ObjectTypeSelection { get; }
    IEnumerable<string> SelectedDatabases { get; }
    IEnumerable<string> SelectedTables { get; }
    string[] Description { get; }
  }

  #region Database Maintenance Tasks

  public interface IDbMaintenanceCheckIntegrityTask : IDatabaseMaintenanceBaseTask
  {
    bool IncludeIndexes { get; }
  }

  public interface IDbMaintenanceDefragmentIndexTask : IDatabaseMaintenanceBaseTask
  {
    bool CompactLargeObjects { get; }
  }

  public interface IDbMaintenanceExecuteAgentJobTask : IDatabaseMaintenanceBaseTask
  {
    string AgentJobId { get; }
  }

  public interface IDbMaintenanceFileCleanupTask : IDatabaseMaintenanceBaseTask
  {
    DtsFileType FileTypeSelected { get; }
    bool DeleteSpecificFile { get; }
    string FolderPath { get; }
    string FileExtension { get; }
    bool CleanSubFolders { get; }
    string FilePath { get; }

    /// <summary>
    /// The age limit is given as a unit from DtsTimeUnitType plus a count of those units.
    /// </summary>
    bool AgeBased { get; }
    DtsTimeUnitType OlderThanTimeUnitType { get; }
    int OlderThanTimeUnits { get; }

  }

  public interface IDbMaintenanceHistoryCleanupTask : IDatabaseMaintenanceBaseTask
  {
    DtsTimeUnitType OlderThanTimeUnitType { get; }
    int OlderThanTimeUnits { get; }
    bool RemoveBackupRestorHistory { get; }
    bool RemoveSqlAgentHistory { get; }
  }

  public interface IDbMaintenanceReindexTask : IDatabaseMaintenanceBaseTask
  {
    bool ReindexWithOriginalAmount { get; }
    int ReindexPercentage { get; }
    bool AdvKeepOnline { get; }
    bool AdvSortInTempdb { get; }
  }

  public interface IDbMaintenanceShrinkTask : IDatabaseMaintenanceBaseTask
  {
    // Shrink and Truncate options
    bool ReturnFreedSpace { get; }

    // Shrink options
    int PercentLimit { get; }
    int DatabaseSizeLimit { get; }
  }

  public interface IDbMaintenanceTSQLExecuteTask : IDatabaseMaintenanceBaseTask
  {
    string SqlStatementSource { get; }
    /// <summary>
    /// Unsigned, so a negative timeout cannot be expressed.
    /// </summary>
    uint TimeOut { get; }
  }

  public interface IDbMaintenanceUpdateStatisticsTask : IDatabaseMaintenanceBaseTask
  {
    DtsStatisticsTarget UpdateType { get; }
    int UpdateSampleValue { get; }
    DtsStatisticsScanType UpdateScanType { get; }
  }

  public interface IDtsDbMaintenanceBackupTask : IDatabaseMaintenanceBaseTask
  {
    //
    // Backup Action Tab
    //

    DtsBackupActionType BackupAction { get; }
    bool BackupIsIncremental { get; }

    //
    // Backup Destination Tab
    //

    DtsDestinationType DestinationCreationType { get; }

    // Auto Generate Option
    string DestinationAutoFolderPath { get; }

    // Manual Specification Option
    IEnumerable<string> DestinationManualList { get; }

    // Verification tab
    bool VerifyIntegrity { get; }

    //
    // Expiration Tab
    //
    bool UseExpiration { get; }

    //
    // Existing Backup Options
    //
    DtsActionForExistingBackups ExistingBackupsAction { get; }
    /// <summary>
    /// Both an absolute ExpireDate and a RetainDays count are exposed alongside UseExpiration.
    /// </summary>
    DateTime ExpireDate { get; }
    int RetainDays { get; }
    DtsBackupCompressionOptions BackupCompressionOption { get; }
  }

  #endregion

  /// <summary>
  /// DtsPkgParser calls ExistsOnDtsServer before LoadFromDtsServer, and stores any exception from
  /// either call as LastError.
  /// </summary>
  public interface IDtsApplication
  {
    bool ExistsOnDtsServer(string pkgPath, string ssisHost);
    IDtsPackage LoadFromDtsServer(string pkgPath, string ssisHost, ErrorCallback errorCallback);
  }

  /// <summary>
  /// Equal is a separate method from object.Equals, so == and Equals on wrappers keep their default
  /// behaviour unless an implementation overrides them.
  /// </summary>
  public interface IDtsExecutable
  {
    object Executable { get; }
    bool Equal(IDtsExecutable executable);
  }

  /// <summary>
  /// Injected into DtsPkgParser, which asks for a new application on every Load call.
  /// </summary>
  public interface IDtsFactory
  {
    IDtsApplication CreateApplication();
  }

  public interface IDtsPackage
  {
    IEnumerable<IDtsExecutable> Executables { get; }
  }

  /// <summary>
  /// In DtsPkgParser, Load returns null on failure and leaves the reason in LastError.
  /// </summary>
  public interface IDtsPkgParser
  {
    IDtsPackage Load(string packageName);
    string LastError { get; }
  }

  /// <summary>
  /// Links two executables, mirroring an SSIS precedence constraint, and EvalOp chooses whether the
  /// expression, the constraint or both are evaluated.
  /// </summary>
  public interface IDtsPrecedenceConstraint
  {
    DtsDTSPrecedenceEvalOp EvalOp { get; }
    IDtsExecutable ConstrainedExecutable { get; }
    IDtsExecutable PrecedenceExecutable { get; }
    bool Equal(object obj);
  }

  public interface IDtsReportingTask
  {
    bool GenerateTextReport { get; }
    bool EmailReport { get; }
    string OperatorName { get; }
  }

  /// <summary>
  /// A sequence is itself an executable, so it can nest inside another sequence's Executables.
  /// </summary>
  public interface IDtsSequence : IDtsExecutable
  {
    string Name { get; }
    IEnumerable<IDtsExecutable> Executables { get; }
    IEnumerable<IDtsPrecedenceConstraint> PrecedenceConstraints { get; }
  }

  /// <summary>
  /// InnerObject exposes the wrapped task object, while Executable comes from IDtsExecutable.
  /// </summary>
  public interface IDtsTaskHost : IDtsExecutable
  {
    object InnerObject { get; }
  }

  #endregion
}
