/*
 * Turns an SSIS Package into a DtsPackage tree. Parse walks the package's top-level executables,
 * and ParseExecutable handles task hosts and sequences, recursing into sequences and copying their
 * precedence constraints. Those constraints refer to executables by ID rather than by object. A
 * host that wraps a maintenance plan task is dispatched by ParseTask, through a chain of type
 * tests, to the matching MaintenanceTaskParser overload. Unsupported or failing items are reported
 * on standard error and skipped, or kept without a task, so parsing carries on with the rest of
 * the package.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using TELLERA.SQLAngel.DtsCommon;
using TELLERA.SQLAngel.DtsCommon.Properties;
using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Management.DatabaseMaintenance;

namespace TELLERA.SQLAngel.DtsBase
{
    /// <summary>
    /// Parser of package.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "by design")]
    internal class PackageParser
    {
        /// <summary>
        /// Receives the maintenance task objects that ParseTask has already identified by type.
        /// </summary>
        private readonly MaintenanceTaskParser _taskParser;
        /// <summary>
        /// Used only for the enum conversions of precedence constraints.
        /// </summary>
        private readonly DtsHelper _dtsHelper;

        public PackageParser(MaintenanceTaskParser taskParser, DtsHelper dtsHelper)
        {
            _taskParser = taskParser;
            _dtsHelper = dtsHelper;
        }

        /// <summary>
        /// Builds a new DtsPackage on every call; the source package is only read.
        /// </summary>
        public DtsPackage Parse(Package pkg)
        {
            DtsPackage package = new DtsPackage();
            package.Name = pkg.Name;
            package.Description = pkg.Description;
            // Only top-level executables are visited here; executables nested in sequences are
            // reached through the recursion in ParseExecutable.
            foreach (Executable executable in pkg.Executables)
            {
                DtsExecutable dtsExecutable = ParseExecutable(executable);
                if (dtsExecutable != null)
                {
                    package.Executables.Add(dtsExecutable);
                }
                else
                {
                    // An executable whose type ParseExecutable does not recognise is left out of
                    // the result, and only a message naming its runtime type is written.
                    Console.Error.WriteLine(Resources.ExecutableTypeIsNotSupported, executable.GetType());
                }
            }

            return package;
        }

        /// <summary>
        /// Converts an executable.
        /// </summary>
        /// <param name="executable">Executable to convert.</param>
        /// <returns>A converted executable.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "by design")]
        private DtsExecutable ParseExecutable(Executable executable)
        {
            // Task hosts are tested first, then sequences; anything else falls through to a null
            // return.
            TaskHost taskHost = executable as TaskHost;
            if (taskHost != null)
            {
                DtsTaskHost host = new DtsTaskHost();
                // Common container fields are copied before the host type is checked, so even a
                // host whose task cannot be parsed keeps the ID that constraints point to.
                FillBaseProperties(host, taskHost);

                // Only hosts of type Task are examined further; other host types are logged and
                // returned with no task.
                if (taskHost.HostType == DTSObjectHostType.Task)
                {
                    if (taskHost.InnerObject != null)
                    {
                        // Unfortunately Microsoft does not install any SQL 2000 Mantenance Plan API assembly, and 
                        // it make impossible to parse this type of task.
                        // The way of this parser is to get inner data of executable. However this is impossible, and
                        // all that we can do is to analyze executable using runtime conditions.
                        DatabaseMaintenanceBaseTask dmbt = taskHost.InnerObject as DatabaseMaintenanceBaseTask;
                        // Inner objects that do not derive from DatabaseMaintenanceBaseTask are
                        // reported as an unsupported maintenance task type.
                        if (dmbt != null)
                        {
                            try
                            {
                                // A null result means the object passed the base-type test but
                                // matched none of the concrete types checked in ParseTask.
                                host.Task = ParseTask(dmbt);
                                if (host.Task == null)
                                {
                                    Console.Error.WriteLine(Resources.FailedToParseTaskType, dmbt.GetType());
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception from any overload leaves the host with no task,
                                // while the failure is logged with the task name and message.
                                host.Task = null;
                                Console.Error.WriteLine(Resources.ParsingOfTaskFailedDueTo, dmbt.TaskName, ex.Message);
                            }
                        }
                        else
                        {
                            Console.Error.WriteLine(Resources.MaintenanceTaskTypeIsNotSupported, taskHost.InnerObject.GetType());
                        }
                    }
                    else
                    {
                        Console.Error.WriteLine(Resources.NoTaskObjectFoundAtHost, taskHost.GetType());
                    }
                }
                else
                {
                    Console.Error.WriteLine(Resources.HostTypeIsNotSupported, taskHost.HostType);
                }

                // The host is returned on every branch, so a task host is never dropped from its
                // parent list; only its Task may be null.
                return host;
            }

            Sequence sequence = executable as Sequence;
            if (sequence != null)
            {
                DtsSequence seq = new DtsSequence();
                FillBaseProperties(seq, sequence);
                // Nested sequences are parsed by the same method, so the tree is copied to any
                // depth.
                foreach (Executable executable2 in sequence.Executables)
                {
                    DtsExecutable exec2 = ParseExecutable(executable2);
                    if (exec2 != null)
                    {
                        seq.Executables.Add(exec2);
                    }
                    else
                    {
                        Console.Error.WriteLine(Resources.ExecutableTypeIsNotSupported, executable2.GetType());
                    }
                }
                // Constraints are copied after the children, and every constraint is added without
                // checking that its IDs match a child that was actually kept.
                foreach (PrecedenceConstraint constraint in sequence.PrecedenceConstraints)
                {
                    seq.Constraints.Add(ParseConstraint(constraint));
                }
                return seq;
            }

            // Null tells the caller to log the executable's type and leave it out.
            return null;
        }

        /// <summary>
        /// Records both ends of the constraint by container ID. An end that is not a DtsContainer
        /// leaves the matching field at its default value.
        /// </summary>
        private DtsPrecedenceConstraint ParseConstraint(PrecedenceConstraint baseConstraint)
        {
            DtsPrecedenceConstraint constraint = new DtsPrecedenceConstraint();
            constraint.ID = baseConstraint.ID;
            var constrainedObject = baseConstraint.ConstrainedExecutable as DtsContainer;
            if (constrainedObject != null)
            {
                constraint.ConstrainedExecutable = constrainedObject.ID;
            }

            var precedenceObject = baseConstraint.PrecedenceExecutable as DtsContainer;
            if (precedenceObject != null)
            {
                constraint.PrecedenceExecutable = precedenceObject.ID;
            }

            constraint.Expression = baseConstraint.Expression;
            constraint.LogicalAnd = baseConstraint.LogicalAnd;
            constraint.EvaluatesTrue = baseConstraint.EvaluatesTrue;
            // The evaluation operation and the expected result value are converted through the
            // helper; Expression, LogicalAnd and EvaluatesTrue are copied as they are.
            constraint.EvalOp = _dtsHelper.ToDtsPrecedenceEvalOp(baseConstraint.EvalOp);
            constraint.Value = _dtsHelper.ToDtsExecResult(baseConstraint.Value);
            return constraint;
        }


        /// <summary>
        /// The first successful type test wins. A class deriving from one of the listed types is
        /// therefore parsed by the earliest matching overload, so the order of these checks
        /// matters.
        /// </summary>
        private MaintenanceTask ParseTask(DatabaseMaintenanceBaseTask baseTask)
        {
            DbMaintenanceBackupTask backupTask = baseTask as DbMaintenanceBackupTask;
            if (backupTask != null)
            {
                return _taskParser.ParseTask(backupTask);
            }

            DbMaintenanceCheckIntegrityTask checkDbTask = baseTask as DbMaintenanceCheckIntegrityTask;
            if (checkDbTask != null)
            {
                return _taskParser.ParseTask(checkDbTask);
            }

            DbMaintenanceExecuteAgentJobTask sqlAgentTask = baseTask as DbMaintenanceExecuteAgentJobTask;
            if (sqlAgentTask != null)
            {
                return _taskParser.ParseTask(sqlAgentTask);
            }

            DbMaintenanceTSQLExecuteTask tsqlTask = baseTask as DbMaintenanceTSQLExecuteTask;
            if (tsqlTask != null)
            {
                return _taskParser.ParseTask(tsqlTask);
            }

            DbMaintenanceHistoryCleanupTask hcTask = baseTask as DbMaintenanceHistoryCleanupTask;
            if (hcTask != null)
            {
                return _taskParser.ParseTask(hcTask);
            }

            DbMaintenanceFileCleanupTask fcTask = baseTask as DbMaintenanceFileCleanupTask;
            if (fcTask != null)
            {
                return _taskParser.ParseTask(fcTask);
            }

            DbMaintenanceNotifyOperatorTask notifyOperatorTask = baseTask as DbMaintenanceNotifyOperatorTask;
            if (notifyOperatorTask != null)
            {
                return _taskParser.ParseTask(notifyOperatorTask);
            }

            DbMaintenanceReindexTask reindexTask = baseTask as DbMaintenanceReindexTask;
            if (reindexTask != null)
            {
                return _taskParser.ParseTask(reindexTask);
            }

            DbMaintenanceDefragmentIndexTask diTask = baseTask as DbMaintenanceDefragmentIndexTask;
            if (diTask != null)
            {
                return _taskParser.ParseTask(diTask);
            }

            DbMaintenanceShrinkTask shTask = baseTask as DbMaintenanceShrinkTask;
            if (shTask != null)
            {
                return _taskParser.ParseTask(shTask);
            }

            DbMaintenanceUpdateStatisticsTask usTask = baseTask as DbMaintenanceUpdateStatisticsTask;
            if (usTask != null)
            {
                return _taskParser.ParseTask(usTask);
            }

            ReportingTask reportingTask = baseTask as ReportingTask;
            if (reportingTask != null)
            {
                return _taskParser.ParseTask(reportingTask);
            }
            // Types not listed above yield null, which ParseExecutable reports as a task type that
            // failed to parse.
            return null;
        }

        /// <summary>
        /// Copies the fields shared by hosts and sequences. ID must be copied so that constraint
        /// references to this executable can be resolved.
        /// </summary>
        private void FillBaseProperties(DtsExecutable executable, DtsContainer container)
        {
            executable.ID = container.ID;
            executable.Name = container.Name;
            executable.Description = container.Description;
            executable.Disable = container.Disable;
            executable.FailParentOnFailure = container.FailParentOnFailure;
        }
    }
}
