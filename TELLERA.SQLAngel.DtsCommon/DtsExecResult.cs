/*
 * Execution outcome codes with fixed integers; Success is zero, so it is the default value of an
 * unset field.
 */
namespace TELLERA.SQLAngel.DtsCommon
{
    public enum DtsExecResult
    {
        Success = 0,
        Failure = 1,
        Completion = 2,
        Canceled = 3
    }
}
