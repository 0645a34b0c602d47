/*
 * Picks which group of databases a task targets, from all to none.
 */
namespace TELLERA.SQLAngel.DtsCommon
{
    public enum DtsDatabaseSelection
    {
        All,
        System,
        User,
        Specific,
        None
    }
}
