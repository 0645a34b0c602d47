/*
 * Translates enum values read from SSIS packages and maintenance-plan tasks into the DtsCommon
 * enums. Every method is a standalone switch with no shared state, mapping each listed member onto
 * its same-named counterpart. Anything else, including an integer cast to the enum that matches no
 * member, throws ArgumentOutOfRangeException named after the parameter. The object-type
 * translation differs in that it shifts the raw value before matching. ArrayListAsStringEnumerable
 * turns an untyped ArrayList into a sequence of strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TELLERA.SQLAngel.DtsCommon;
using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Management.DatabaseMaintenance;
using Microsoft.SqlServer.Management.Smo;
using ObjectType = Microsoft.SqlServer.Management.DatabaseMaintenance.ObjectType;

namespace TELLERA.SQLAngel.DtsBase
{
    /// <summary>
    /// Holds no state; Dts14Helper derives from it to add translations for backup compression and
    /// encryption.
    /// </summary>
    public class DtsHelper
    {        
        /// <summary>
        /// Five selection kinds map across; an unknown value throws rather than falling back to
        /// None.
        /// </summary>
        public DtsDatabaseSelection ToDtsDatabaseSelection(DatabaseSelection databaseSelectionType)
        {
            switch (databaseSelectionType)
            {
                case DatabaseSelection.None:
                    return DtsDatabaseSelection.None;
                case DatabaseSelection.All:
                    return DtsDatabaseSelection.All;
                case DatabaseSelection.System:
                    return DtsDatabaseSelection.System;
                case DatabaseSelection.User:
                    return DtsDatabaseSelection.User;
                case DatabaseSelection.Specific:
                    return DtsDatabaseSelection.Specific;
                default:
                    // The parameter name passed matches the method's argument, so the exception
                    // message shows which translation met the unknown value.
                    throw new ArgumentOutOfRangeException("databaseSelectionType");
            }
        }

        /// <summary>
        /// Database, Files and Log are the only backup actions recognised.
        /// </summary>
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

        /// <summary>
        /// Only Auto and Manual are recognised.
        /// </summary>
        public DtsDestinationType ToDtsDestinationType(DestinationType destinationCreationType)
        {
            switch (destinationCreationType)
            {
                case DestinationType.Auto:
                    return DtsDestinationType.Auto;
                case DestinationType.Manual:
                    return DtsDestinationType.Manual;
                default:
                    throw new ArgumentOutOfRangeException("destinationCreationType");
            }
        }

        /// <summary>
        /// Lazy iterator: nothing runs until the result is enumerated, so a null list or a
        /// non-string element fails only then. A non-string element fails with InvalidCastException
        /// from the cast the foreach makes, and null elements come through as null.
        /// </summary>
        public IEnumerable<string> ArrayListAsStringEnumerable(ArrayList arrayList)
        {
            foreach (string item in arrayList)
            {
                yield return item;
            }
        }

        /// <param name="objectTypeSelection">Type of the object: tables and views, table or view</param>
        public DtsObjectType ToDtsObjectType(ObjectType objectTypeSelection)
        {
            // OBJECT_TYPES are negative numbers which also needs to be translated.
            const int pseudoZeroOffset = 1;
            // Shifting by one moves the negative type values into the range 0 to 3, for example a
            // value of -1 becomes 0 and maps to TableView. Any value outside -1 to 2 throws.
            var realZeroOffset = ((int)objectTypeSelection) + pseudoZeroOffset;
            // The case labels are shifted values, so a further ObjectType member would be matched
            // by its value plus one.
            switch(realZeroOffset)
            {
                case 3: // ObjectType.Invalid
                    return DtsObjectType.Invalid;
                case 2: // ObjectType.View
                    return DtsObjectType.View;
                case 1: // ObjectType.Table
                    return DtsObjectType.Table;
                case 0:// ObjectType.TableView
                    return DtsObjectType.TableView;
                default:
                    throw new ArgumentOutOfRangeException("objectTypeSelection");
            }
        }

        /// <summary>
        /// All, Specific and None are the three table selections recognised; the order of the cases
        /// has no bearing on the result.
        /// </summary>
        public DtsTableSelection ToDtsTableSelection(TableSelection tableSelectionType)
        {
            switch(tableSelectionType)
            {
                case TableSelection.All:
                    return DtsTableSelection.All;
                case TableSelection.Specific:
                    return DtsTableSelection.Specific;
                case TableSelection.None:
                    return DtsTableSelection.None;
                default:
                    throw new ArgumentOutOfRangeException("tableSelectionType");
            }
        }

        /// <summary>
        /// Converts the unit of the olderThan threshold; five units are known, from Hour to Year,
        /// and any other throws.
        /// </summary>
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

        /// <summary>
        /// Only backup files and report files are distinguished; any other type throws.
        /// </summary>
        public DtsFileType ToDtsFileType(FileType fileTypeSelected)
        {
            switch(fileTypeSelected)
            {
                case FileType.FileBackup:
                    return DtsFileType.FileBackup;
                case FileType.FileReport:
                    return DtsFileType.FileReport;
                default:
                    throw new ArgumentOutOfRangeException("fileTypeSelected");
             }
        }

        /// <summary>
        /// Written without a default branch: every listed value returns from inside the switch, so
        /// reaching the throw after it means the value was unlisted.
        /// </summary>
        public DtsStatisticsTarget ToDtsStatisticsTarget(StatisticsTarget updateType)
        {
            switch (updateType)
            {
                case StatisticsTarget.Index:
                    return DtsStatisticsTarget.Index;
                case StatisticsTarget.Column:
                    return DtsStatisticsTarget.Column;
                case StatisticsTarget.All:
                    return DtsStatisticsTarget.All;
            }
            throw new ArgumentOutOfRangeException("updateType");
        }

        /// <summary>
        /// Percent and Rows are mapped as kinds only; any sample size that goes with them is not
        /// carried by this method.
        /// </summary>
        public DtsStatisticsScanType ToDtsStatisticsScanType(StatisticsScanType updateScanType)
        {
            switch (updateScanType)
            {
                case StatisticsScanType.Default:
                    return DtsStatisticsScanType.Default;
                case StatisticsScanType.Resample:
                    return DtsStatisticsScanType.Resample;
                case StatisticsScanType.FullScan:
                    return DtsStatisticsScanType.FullScan;
                case StatisticsScanType.Percent:
                    return DtsStatisticsScanType.Percent;
                case StatisticsScanType.Rows:
                    return DtsStatisticsScanType.Rows;
            }
            throw new ArgumentOutOfRangeException("updateScanType");
        }

        /// <summary>
        /// Only Append and Overwrite are handled; any other value throws.
        /// </summary>
        public DtsActionForExistingBackups ToDtsActionForExistingBackups(ActionForExistingBackups existingBackupsAction)
        {
            switch (existingBackupsAction)
            {
                case ActionForExistingBackups.Append:
                    return DtsActionForExistingBackups.Append;
                case ActionForExistingBackups.Overwrite:
                    return DtsActionForExistingBackups.Overwrite;                
            }
            throw new ArgumentOutOfRangeException("existingBackupsAction");
        }

        /// <summary>
        /// Maps how a precedence constraint is evaluated: by the constraint, by the expression, or
        /// by both joined with and or or.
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
        /// Four execution outcomes are mapped; Completion stays a separate value rather than being
        /// folded into Success.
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
