/*
 * Lists the cipher choices that a backup's encryption setting can name.
 */
namespace TELLERA.SQLAngel.DtsCommon
{
    public enum DtsBackupEncryptionAlgorithm
    {
        Aes128,
        Aes192,
        Aes256,
        TripleDes
    }
}
