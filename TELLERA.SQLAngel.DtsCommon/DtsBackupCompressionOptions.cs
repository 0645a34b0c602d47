/*
 * Compression choice for a backup: off, on, or left at default.
 */
namespace TELLERA.SQLAngel.DtsCommon
{
    public enum DtsBackupCompressionOptions
    {
        Off,
        On,
        Default
    }
}
