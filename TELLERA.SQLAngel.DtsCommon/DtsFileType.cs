/*
 * Marks whether a cleanup targets backup files or report files.
 */
namespace TELLERA.SQLAngel.DtsCommon
{
    public enum DtsFileType
    {
        FileBackup,
        FileReport
    }
}
