/*
 * Extends the shared enum translations with three more, used when reading backup tasks:
 * compression option, encryption algorithm and encryptor type. Each method is a one-to-one switch
 * from the management-object enum onto the same-named DtsCommon value. Each throws
 * ArgumentOutOfRangeException, naming its parameter, for any value it does not list.
 */
using System;
using TELLERA.SQLAngel.DtsBase;
using TELLERA.SQLAngel.DtsCommon;
using Microsoft.SqlServer.Management.Smo;

namespace TELLERA.SQLAngel.Dts14PackageParser
{
    /// <summary>
    /// Inherits every DtsHelper translation, so the single instance that Program creates serves
    /// both the package parser and the task parser that needs these extra ones.
    /// </summary>
    public class Dts14Helper : DtsHelper
    {
        /// <summary>
        /// Default records that the server-wide compression setting applies rather than an
        /// explicit choice.
        /// </summary>
        public DtsBackupCompressionOptions ToDtsBackupCompressionOptions(BackupCompressionOptions backupCompressionOption)
        {
            switch (backupCompressionOption)
            {
                case BackupCompressionOptions.Default:
                    return DtsBackupCompressionOptions.Default;
                case BackupCompressionOptions.On:
                    return DtsBackupCompressionOptions.On;
                case BackupCompressionOptions.Off:
                    return DtsBackupCompressionOptions.Off;
                default:
                    throw new ArgumentOutOfRangeException("backupCompressionOption");
            }
        }

        /// <summary>
        /// Four algorithms are listed; any other member, or a cast integer outside the enum,
        /// reaches the default branch and throws.
        /// </summary>
        public DtsBackupEncryptionAlgorithm ToDtsBackupEncryptionAlgorithm(BackupEncryptionAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case BackupEncryptionAlgorithm.Aes128:
                    return DtsBackupEncryptionAlgorithm.Aes128;
                case BackupEncryptionAlgorithm.Aes192:
                    return DtsBackupEncryptionAlgorithm.Aes192;
                case BackupEncryptionAlgorithm.Aes256:
                    return DtsBackupEncryptionAlgorithm.Aes256;
                case BackupEncryptionAlgorithm.TripleDes:
                    return DtsBackupEncryptionAlgorithm.TripleDes;
                default:
                    throw new ArgumentOutOfRangeException("algorithm");
            }
        }

        /// <summary>
        /// Only the server certificate and server asymmetric key encryptors are mapped.
        /// </summary>
        public DtsBackupEncryptorType ToDtsBackupEncryptorType(BackupEncryptorType encryptorType)
        {
            switch (encryptorType)
            {
                case BackupEncryptorType.ServerCertificate:
                    return DtsBackupEncryptorType.ServerCertificate;
                case BackupEncryptorType.ServerAsymmetricKey:
                    return DtsBackupEncryptorType.ServerAsymmetricKey;
                default:
                    throw new ArgumentOutOfRangeException("encryptorType");
            }
        }
    }
}
