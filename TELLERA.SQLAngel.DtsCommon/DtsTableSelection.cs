/*
 * Picks which tables a task targets: all, specific, or none.
 */
namespace TELLERA.SQLAngel.DtsCommon
{
    public enum DtsTableSelection
    {
        All,
        Specific,
        None
    }
}
