/*
 * Time units that are paired with a count to express an age for cleanup.
 */
namespace TELLERA.SQLAngel.DtsCommon
{
    public enum DtsTimeUnitType
    {
        Day,
        Week,
        Month,
        Year,
        Hour
    }
}
