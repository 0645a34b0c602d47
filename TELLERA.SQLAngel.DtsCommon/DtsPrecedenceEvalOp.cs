/*
 * Explicit integers fix each name's value regardless of declaration order.
 */
namespace TELLERA.SQLAngel.DtsCommon
{
    public enum DtsPrecedenceEvalOp
    {
        Constraint = 2,
        Expression = 1,
        ExpressionAndConstraint = 3,
        ExpressionOrConstraint = 4
    }
}
