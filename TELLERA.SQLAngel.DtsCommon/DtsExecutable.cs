/*
 * Abstract base for package steps; XmlInclude lets XmlSerializer handle the task-host and sequence
 * subclasses through base-typed fields and lists.
 */
using System;
using System.Xml.Serialization;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    [XmlInclude(typeof(DtsTaskHost))]
    [XmlInclude(typeof(DtsSequence))]
    public abstract class DtsExecutable
    {
        public string ID;
        public string Name;
        public string Description;
        public bool Disable;
        public bool FailParentOnFailure;
    }
}
