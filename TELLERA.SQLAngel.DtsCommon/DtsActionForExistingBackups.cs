/*
 * Chooses whether a backup appends to or overwrites existing backups.
 */
namespace TELLERA.SQLAngel.DtsCommon
{
    public enum DtsActionForExistingBackups
    {
        Append,
        Overwrite
    }
}
