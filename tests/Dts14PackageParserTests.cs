using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TELLERA.SQLAngel.DtsCommon;
using Xunit;

namespace TELLERA.Tests
{
    /// <summary>Runs the built parser as a user does, over the stand-in's package store.</summary>
    public class Dts14PackageParserTests
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        private static string ExampleStore()
        {
            var dir = new DirectoryInfo(Bin);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs", "Ssis", "store");
        }

        private static (string Out, string Err) Run(string store, params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "Dts14PackageParser.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            info.EnvironmentVariables["SSIS_PACKAGE_STORE"] = store;
            using (var process = Process.Start(info))
            {
                var err = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (output, err.Result);
            }
        }

        private static DtsPackage Deserialize(string xml) =>
            (DtsPackage)new XmlSerializer(typeof(DtsPackage)).Deserialize(new StringReader(xml));

        private static string StoreWith(string name, string packageXml)
        {
            var store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var folder = Path.Combine(store, "MSDB", "Maintenance Plans");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name + ".dtsx"), packageXml);
            return store;
        }

        [Fact]
        public void WithoutPlanOrListingPrintsUsage()
        {
            foreach (var args in new[] { new string[0], new[] { "/s=SQL01" } })
            {
                var (output, err) = Run(ExampleStore(), args);
                Assert.Equal("", output);
                Assert.StartsWith("Usage:", err);
                Assert.Contains("/p=NAME", err);
            }
        }

        [Fact]
        public void ListingRecursesIntoSubfolders()
        {
            var (_, err) = Run(ExampleStore(), "/l", "/s=.");
            Assert.Equal(new[] { "Available maintenance plans:", @"MSDB\Maintenance Plans\Archive\Monthly", @"MSDB\Maintenance Plans\Nightly" },
                err.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void PlanIsWrittenAsXmlWithEveryTaskType()
        {
            var (output, err) = Run(ExampleStore(), "/p=Nightly");
            Assert.Equal("", err);
            var package = Deserialize(output);
            Assert.Equal("Nightly", package.Name);
            var subplan = Assert.IsType<DtsSequence>(Assert.Single(package.Executables));
            var tasks = subplan.Executables.OfType<DtsTaskHost>().Select(h => h.Task)
                .Concat(subplan.Executables.OfType<DtsSequence>().SelectMany(s => s.Executables).OfType<DtsTaskHost>().Select(h => h.Task)).ToList();
            Assert.Equal(12, tasks.Select(t => t.GetType()).Distinct().Count());

            var backup = tasks.OfType<BackupTask>().Single();
            Assert.Equal(new[] { "Sales", "Stock" }, backup.SelectedDatabases);
            Assert.Equal(DtsDatabaseSelection.Specific, backup.DatabaseSelectionType);
            Assert.Equal(DtsDestinationType.Manual, backup.DestinationCreationType);
            Assert.Equal(DtsActionForExistingBackups.Overwrite, backup.ExistingBackupsAction);
            Assert.Equal(new DateTime(2027, 1, 31), backup.ExpireDate);
            Assert.Equal(DtsBackupCompressionOptions.On, backup.BackupCompressionOption);
            Assert.Equal(DtsBackupEncryptionAlgorithm.Aes256, backup.BackupEncryptionAlgorithm);
            Assert.Equal("BackupCert", backup.BackupEncryptorName);
            Assert.Equal(new[] { "Check Database integrity on Local server connection", "Databases: All user databases" },
                tasks.OfType<CheckDbIntegrityTask>().Single().Description);
            Assert.Equal(DtsObjectType.TableView, tasks.OfType<CheckDbIntegrityTask>().Single().ObjectTypeSelection);
            Assert.Equal(DtsObjectType.View, tasks.OfType<DefragmentIndexTask>().Single().ObjectTypeSelection);
            var statistics = tasks.OfType<UpdateStatisticsTask>().Single();
            Assert.Equal(DtsStatisticsTarget.Index, statistics.UpdateType);
            Assert.Equal(DtsStatisticsScanType.Percent, statistics.UpdateScanType);
            Assert.Equal("EXEC dbo.ArchiveOrders", tasks.OfType<ExecuteTsqlTask>().Single().SqlStatement);
            Assert.Equal(DtsFileType.FileBackup, tasks.OfType<FileCleanupTask>().Single().FileTypeSelected);
            Assert.Equal(DtsTimeUnitType.Week, tasks.OfType<HistoryCleanupTask>().Single().OlderThanTimeUnitType);
            Assert.Equal("Nightly maintenance", tasks.OfType<NotifyOperatorTask>().Single().Subject);
            Assert.Equal("DBA", tasks.OfType<DtsReportingTask>().Single().Operator);

            var constraint = Assert.Single(subplan.Constraints);
            Assert.Equal(subplan.Executables[0].ID, constraint.PrecedenceExecutable);
            Assert.Equal(subplan.Executables[1].ID, constraint.ConstrainedExecutable);
            Assert.Equal(DtsPrecedenceEvalOp.ExpressionAndConstraint, constraint.EvalOp);
            Assert.Equal(DtsExecResult.Completion, subplan.Executables.OfType<DtsSequence>().Single().Constraints.Single().Value);
        }

        [Fact]
        public void MissingOrUnreadablePlansAreReported()
        {
            var (output, err) = Run(ExampleStore(), "/p=Weekly");
            Assert.Equal("", output);
            Assert.Contains(@"Package 'MSDB\Maintenance Plans\Weekly' is not found", err);

            (output, err) = Run(StoreWith("Broken", "<Package><TaskHost>"), "/p=Broken");
            Assert.Equal("", output);
            Assert.Contains("Error in ", err);
            Assert.Contains(@"Loading of package 'MSDB\Maintenance Plans\Broken' failed", err);
        }

        [Fact]
        public void FaultyTasksAndHostsAreReportedAndTheRestIsWritten()
        {
            var store = StoreWith("Odd", @"<Package Name=""Odd"">
  <TaskHost ID=""a"" Name=""Bad object type""><DbMaintenanceShrinkTask TaskName=""Bad object type"" ObjectTypeSelection=""7"" /></TaskHost>
  <TaskHost ID=""b"" Name=""Plain SQL""><ExecuteSQLTask TaskName=""Plain SQL"" /></TaskHost>
  <TaskHost ID=""c"" Name=""Other host"" HostType=""3"" />
  <TaskHost ID=""d"" Name=""Empty host"" />
  <ForLoop ID=""e"" Name=""Loop"" />
  <TaskHost ID=""f"" Name=""Integrity""><DbMaintenanceCheckIntegrityTask TaskName=""Integrity"" ObjectTypeSelection=""Table"" /></TaskHost>
</Package>");
            var (output, err) = Run(store, "/p=Odd");

            Assert.Contains("Parsing of task 'Bad object type' failed due to:", err);
            Assert.Contains("Failed to parse task of type Microsoft.SqlServer.Dts.Tasks.ExecuteSQLTask.ExecuteSQLTask", err);
            Assert.Contains("Host type 3 is not supported", err);
            Assert.Contains("No task object found at host", err);
            Assert.Contains("Executable type Microsoft.SqlServer.Dts.Runtime.ForLoop is not supported", err);
            var hosts = Deserialize(output).Executables.Cast<DtsTaskHost>().ToList();
            Assert.Equal(new[] { "a", "b", "c", "d", "f" }, hosts.Select(h => h.ID));
            Assert.IsType<CheckDbIntegrityTask>(hosts.Last().Task);
            Assert.All(hosts.Take(4), h => Assert.Null(h.Task));
        }
    }
}
