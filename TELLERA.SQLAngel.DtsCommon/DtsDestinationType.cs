/*
 * Two-way choice, Auto or Manual, for where backups are written.
 */
namespace TELLERA.SQLAngel.DtsCommon
{
    public enum DtsDestinationType
    {
        Auto,
        Manual
    }
}
