/*
 * Holds the settings of one backup step as public fields for serialization, adding backup kind,
 * destinations, expiry and encryption choices to the database selection inherited from
 * MaintenanceTask.
 */
using System;
using System.Collections.Generic;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class BackupTask : MaintenanceTask
    {
        public DtsBackupActionType BackupAction;
        public bool BackupIsIncremental;
        /// <summary>
        /// Initialized to an empty list, so it is never null on a new instance.
        /// </summary>
        public List<string> DestinationManualList = new List<string>();
        public string DestinationAutoFolderPath;
        public DtsDestinationType DestinationCreationType;
        public DtsActionForExistingBackups ExistingBackupsAction;
        public bool VerifyIntegrity;
        public bool UseExpiration;
        public DateTime ExpireDate;
        public int RetainDays;
        public DtsBackupCompressionOptions BackupCompressionOption;
        public bool IsBackupEncrypted;
        public DtsBackupEncryptionAlgorithm BackupEncryptionAlgorithm;
        public DtsBackupEncryptorType BackupEncryptorType;
        public string BackupEncryptorName;
    }
}
