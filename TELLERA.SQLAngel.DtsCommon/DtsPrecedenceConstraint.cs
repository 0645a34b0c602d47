/*
 * Stores a link between two steps, each referenced by string, plus the expression, result value
 * and operator that govern it.
 */
using System;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class DtsPrecedenceConstraint
    {
        public string ID;
        public string ConstrainedExecutable;
        public string PrecedenceExecutable;
        public string Expression;
        public bool LogicalAnd;
        public bool EvaluatesTrue;
        public DtsPrecedenceEvalOp EvalOp;
        public DtsExecResult Value;
    }
}
