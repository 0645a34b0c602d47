/*
 * Names what a backup covers: a whole database, files, or the log.
 */
namespace TELLERA.SQLAngel.DtsCommon
{
    public enum DtsBackupActionType
    {
        Database,
        Files,
        Log
    }
}
