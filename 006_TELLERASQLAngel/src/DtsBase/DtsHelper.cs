using System;
using System.Collections;
using System.Collections.Generic;
using TELLERA.SQLAngel.DtsCommon;
using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Management.DatabaseMaintenance;
using Microsoft.SqlServer.Management.Smo;

namespace TELLERA.SQLAngel.DtsBase
{
    /// <summary>
    /// Converts SMO, maintenance-task and SSIS enum values to the tool's own Dts enums used in the
    /// XML output. Every conversion throws ArgumentOutOfRangeException on an unlisted value instead
    /// of guessing.
    /// </summary>
    public class DtsHelper
    {        
        public DtsDatabaseSelection ToDtsDatabaseSelection(DatabaseSelection databaseSelectionType)
        {
            switch (databaseSelectionType)
            {
                case DatabaseSelection.None:
                    return DtsDatabaseSelection.None;
                case DatabaseSelection.All:
                    return DtsDatabaseSelection.AllDatabases;
                case DatabaseSelection.System:
                    return DtsDatabaseSelection.AllSystemDatabases;
                case DatabaseSelection.User:
                    return DtsDatabaseSelection.AllUserDatabases;
                case DatabaseSelection.Specific:
                    return DtsDatabaseSelection.SpecificDatabases;
                default:
                    throw new ArgumentOutOfRangeException("databaseSelectionType");
            }
        }

        public DtsBackupActionType ToDtsBackupActionType(BackupActionType backupAction)
        {
            switch (backupAction)
            {
                case BackupActionType.Database:
                    return DtsBackupActionType.Database;
                case BackupActionType.Files:
                    return DtsBackupActionType.Files;
                case BackupActionType.Log:
                    return DtsBackupActionType.Log;
                default:
                    throw new ArgumentOutOfRangeException("backupAction");
            }
        }

        public DtsDestinationType ToDtsDestinationType(DestinationType destinationCreationType)
        {
            switch (destinationCreationType)
            {
                case DestinationType.Tape:
                    return DtsDestinationType.Tape;
                case DestinationType.Disk:
                    return DtsDestinationType.Disk;
                default:
                    throw new ArgumentOutOfRangeException("destinationCreationType");
            }
        }

        /// <summary>
        /// Casts each element to string while enumerating, so a non-string element throws
        /// InvalidCastException. The enumeration is lazy, so the error shows up only when the
        /// result is iterated.
        /// </summary>
        public IEnumerable<string> ArrayListAsStringEnumerable(ArrayList arrayList)
        {
            foreach (string item in arrayList)
            {
                yield return item;
            }
        }

        /// <param name="objectTypeSelection">Type of the backup object: table, view or function</param>
        public DtsObjectType ToDtsObjectType(ObjectType objectTypeSelection)
        {
            // OBJECT_TYPES are negative numbers which also needs to be translated.
            const int pseudoZeroOffset = 1;
            // Shifting by one moves the negative type values into the range 0 to 3, for example a
            // value of -1 becomes 0 and maps to All. Any value outside -1 to 2 throws.
            var realZeroOffset = ((int)objectTypeSelection) + pseudoZeroOffset;
            switch(realZeroOffset)
            {
                case 3: // OBJECT_TYPES.Function
                    return DtsObjectType.Function;
                case 2: // OBJECT_TYPES.View
                    return DtsObjectType.View;
                case 1: // OBJECT_TYPES.Table
                    return DtsObjectType.Table;
                case 0:// OBJECT_TYPES.All
                    return DtsObjectType.All;
                default:
                    throw new ArgumentOutOfRangeException("objectTypeSelection");
            }
        }

        public DtsTableSelection ToDtsTableSelection(TableSelection tableSelectionType)
        {
            switch(tableSelectionType)
            {
                case TableSelection.AllTables:
                    return DtsTableSelection.AllTables;
                case TableSelection.AllSystemTables:
                    return DtsTableSelection.AllSystemTables;
                case TableSelection.AllUserTables:
                    return DtsTableSelection.AllUserTables;
                default:
                    throw new ArgumentOutOfRangeException("tableSelectionType");
            }
        }

        public DtsTimeUnitType ToDtsTimeUnitType(TimeUnitType olderThanTimeUnitType)
        {
            switch (olderThanTimeUnitType)
            {
                case TimeUnitType.Day:
                    return DtsTimeUnitType.Day;
                case TimeUnitType.Week:
                    return DtsTimeUnitType.Week;
                case TimeUnitType.Month:
                    return DtsTimeUnitType.Month;
                case TimeUnitType.Year:
                    return DtsTimeUnitType.Year;
                case TimeUnitType.Hour:
                    return DtsTimeUnitType.Hour;
                default:
                    throw new ArgumentOutOfRangeException("olderThanTimeUnitType");
            }
        }           

        public DtsFileType ToDtsFileType(FileType fileTypeSelected)
        {
            switch(fileTypeSelected)
            {
                case FileType.Data:
                    return DtsFileType.Data;
                case FileType.Log:
                    return DtsFileType.Log;
                default:
                    throw new ArgumentOutOfRangeException("fileTypeSelected");
             }
        }

        /// <summary>
        /// The throw sits after the switch, so any value without a matching case reaches it, the
        /// same as a default branch.
        /// </summary>
        public DtsStatisticsTarget ToDtsStatisticsTarget(StatisticsTarget updateType)
        {
            switch (updateType)
            {
                case StatisticsTarget.Index:
                    return DtsStatisticsTarget.IndexesOnly;
                case StatisticsTarget.Column:
                    return DtsStatisticsTarget.ColumnsOnly;
                case StatisticsTarget.All:
                    return DtsStatisticsTarget.AllStatistics;
            }
            throw new ArgumentOutOfRangeException("updateType");
        }

        public DtsStatisticsScanType ToDtsStatisticsScanType(StatisticsScanType updateScanType)
        {
            switch (updateScanType)
            {
                // Default maps to UseDefaultRecompute and Resample maps to Recompute; the names
                // differ, so match by meaning.
                case StatisticsScanType.Default:
                    return DtsStatisticsScanType.UseDefaultRecompute;
                case StatisticsScanType.Resample:
                    return DtsStatisticsScanType.Recompute;
                case StatisticsScanType.FullScan:
                    return DtsStatisticsScanType.WithFullScan;
                case StatisticsScanType.Percent:
                    return DtsStatisticsScanType.WithSampleByPercent;
                case StatisticsScanType.Rows:
                    return DtsStatisticsScanType.WithSampleRows;
            }
            throw new ArgumentOutOfRangeException("updateScanType");
        }

        /// <summary>
        /// Only None and Overwrite are handled; any other value throws.
        /// </summary>
        public DtsActionForExistingBackups ToDtsActionForExistingBackups(ActionForExistingBackups existingBackupsAction)
        {
            switch (existingBackupsAction)
            {
                case ActionForExistingBackups.None:
                    return DtsActionForExistingBackups.None;
                case ActionForExistingBackups.Overwrite:
                    return DtsActionForExistingBackups.Overwrite;                
            }
            throw new ArgumentOutOfRangeException("existingBackupsAction");
        }

        /// <summary>
        /// Converts the evaluation mode of a precedence constraint, meaning whether a step
        /// condition checks the result, an expression, or a combination of both.
        /// </summary>
        public DtsPrecedenceEvalOp ToDtsPrecedenceEvalOp(DTSPrecedenceEvalOp evalOp)
        {
            switch (evalOp)
            {
                case DTSPrecedenceEvalOp.Constraint:
                    return DtsPrecedenceEvalOp.Constraint;
                case DTSPrecedenceEvalOp.Expression:
                    return DtsPrecedenceEvalOp.Expression;
                case DTSPrecedenceEvalOp.ExpressionAndConstraint:
                    return DtsPrecedenceEvalOp.ExpressionAndConstraint;
                case DTSPrecedenceEvalOp.ExpressionOrConstraint:
                    return DtsPrecedenceEvalOp.ExpressionOrConstraint;
                default:
                    throw new ArgumentOutOfRangeException("evalOp");
            }
        }

        /// <summary>
        /// Converts the result a precedence constraint waits for. Completion means the next step
        /// runs whatever the outcome of the earlier one.
        /// </summary>
        public DtsExecResult ToDtsExecResult(DTSExecResult execResult)
        {
            switch (execResult)
            {
                case DTSExecResult.Canceled:
                    return DtsExecResult.Canceled;
                case DTSExecResult.Failure:
                    return DtsExecResult.Failure;
                case DTSExecResult.Success:
                    return DtsExecResult.Success;
                case DTSExecResult.Completion:
                    return DtsExecResult.Completion;
                default:
                    throw new ArgumentOutOfRangeException("execResult");
            }
        }
    }
}
