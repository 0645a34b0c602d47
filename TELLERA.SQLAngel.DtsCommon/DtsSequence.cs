/*
 * A container step that holds child steps and the constraints between them; both lists start
 * empty.
 */
using System;
using System.Collections.Generic;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class DtsSequence : DtsExecutable
    {
        public List<DtsExecutable> Executables = new List<DtsExecutable>();
        public List<DtsPrecedenceConstraint> Constraints = new List<DtsPrecedenceConstraint>();
    }
}
