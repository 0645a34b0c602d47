/*
 * Reads the backup and notify-operator tasks of a maintenance plan. Each override lets the base
 * parser build the task first, then copies on the fields the base does not fill, translating enums
 * through the shared Dts14Helper.
 */
using TELLERA.SQLAngel.DtsBase;
using TELLERA.SQLAngel.DtsCommon;
using Microsoft.SqlServer.Management.DatabaseMaintenance;

namespace TELLERA.SQLAngel.Dts14PackageParser
{
    internal class MaintenanceTask14Parser : MaintenanceTaskParser
    {
        /// <summary>
        /// The same instance is given to the base; it is held here with its derived type so the
        /// compression and encryption translators can be called.
        /// </summary>
        private readonly Dts14Helper _dtsHelper;

        public MaintenanceTask14Parser(Dts14Helper dtsHelper) : base(dtsHelper)
        {
            _dtsHelper = dtsHelper;
        }

        public override BackupTask ParseTask(DbMaintenanceBackupTask baseTask)
        {
            var task = base.ParseTask(baseTask);

            // SQL 2014 - 12.0
            task.BackupCompressionOption = _dtsHelper.ToDtsBackupCompressionOptions(baseTask.BackupCompressionOption);
            task.IsBackupEncrypted = baseTask.IsBackupEncrypted;
            // Translated even when the backup is not encrypted, so an unlisted value here throws
            // out of ParseTask.
            task.BackupEncryptionAlgorithm = _dtsHelper.ToDtsBackupEncryptionAlgorithm(baseTask.BackupEncryptionAlgorithm);
            task.BackupEncryptorType = _dtsHelper.ToDtsBackupEncryptorType(baseTask.BackupEncryptorType);
            task.BackupEncryptorName = baseTask.BackupEncryptorName;

            return task;
        }

        public override NotifyOperatorTask ParseTask(DbMaintenanceNotifyOperatorTask baseTask)
        {
            var task = base.ParseTask(baseTask);
            task.Subject = baseTask.Subject;
            return task;
        }
    }
}
