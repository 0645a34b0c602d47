/*
 * Root of a plan: a name, a description, and an initially empty list of top-level steps.
 */
using System;
using System.Collections.Generic;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class DtsPackage
    {
        public string Name;
        public string Description;
        public List<DtsExecutable> Executables = new List<DtsExecutable>();
    }
}
