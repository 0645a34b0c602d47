// Stand-in for the SQL Server Integration Services runtime (Microsoft.SqlServer.Dts.Runtime), which no
// registry serves: only the members that the plan parser calls. Its package store is a folder tree
// under the root that SSIS_PACKAGE_STORE names (the working folder when unset): server "." is the root
// itself, another server a subfolder of that name, a package path such as
// MSDB\Maintenance Plans\Nightly the file MSDB/Maintenance Plans/Nightly.dtsx in the stand-in's own
// plain XML form (see store/ beside this file).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SqlServer.Management.DatabaseMaintenance;

namespace Microsoft.SqlServer.Dts.Runtime
{
    public enum DTSPackageInfoFlags { Folder, Package }

    public enum DTSObjectHostType { Task }

    public enum DTSPrecedenceEvalOp { Expression = 1, Constraint = 2, ExpressionAndConstraint = 3, ExpressionOrConstraint = 4 }

    public enum DTSExecResult { Success, Failure, Completion, Canceled }

    public abstract class DtsObject
    {
    }

    public interface Executable
    {
    }

    public abstract class DtsContainer : DtsObject
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Disable { get; set; }
        public bool FailParentOnFailure { get; set; }
    }

    public class TaskHost : DtsContainer, Executable
    {
        public DTSObjectHostType HostType { get; set; }
        public object InnerObject { get; set; }
    }

    public class Sequence : DtsContainer, Executable
    {
        public List<Executable> Executables { get; } = new List<Executable>();
        public List<PrecedenceConstraint> PrecedenceConstraints { get; } = new List<PrecedenceConstraint>();
    }

    /// <summary>A loop container: an executable that the plan parser does not support.</summary>
    public class ForLoop : DtsContainer, Executable
    {
    }

    public class Package : Sequence
    {
    }

    public class PrecedenceConstraint : DtsObject
    {
        public string ID { get; set; }
        public Executable PrecedenceExecutable { get; set; }
        public Executable ConstrainedExecutable { get; set; }
        public string Expression { get; set; }
        public bool LogicalAnd { get; set; }
        public bool EvaluatesTrue { get; set; }
        public DTSPrecedenceEvalOp EvalOp { get; set; }
        public DTSExecResult Value { get; set; }
    }

    public class PackageInfo
    {
        public string Name { get; set; }
        public DTSPackageInfoFlags Flags { get; set; }
    }

    public class DefaultEvents
    {
        public virtual bool OnError(DtsObject source, int errorCode, string subComponent, string description, string helpFile, int helpContext, string idofInterfaceWithError)
        {
            return false;
        }
    }

    public class Application : DtsObject
    {
        private const string PackageExtension = ".dtsx";

        public bool ExistsOnDtsServer(string sPackagePath, string sServerName)
        {
            return File.Exists(StorePath(sPackagePath, sServerName) + PackageExtension);
        }

        public List<PackageInfo> GetDtsServerPackageInfos(string sFolder, string sServerName)
        {
            var folder = new DirectoryInfo(StorePath(sFolder, sServerName));
            return folder.GetDirectories().OrderBy(d => d.Name).Select(d => new PackageInfo { Name = d.Name, Flags = DTSPackageInfoFlags.Folder })
                .Concat(folder.GetFiles("*" + PackageExtension).OrderBy(f => f.Name).Select(f => new PackageInfo { Name = Path.GetFileNameWithoutExtension(f.Name), Flags = DTSPackageInfoFlags.Package }))
                .ToList();
        }

        /// <summary>A package that cannot be read is reported through events.OnError, and gives null.</summary>
        public Package LoadFromDtsServer(string sPackagePath, string sServerName, DefaultEvents events)
        {
            try
            {
                var root = XDocument.Load(StorePath(sPackagePath, sServerName) + PackageExtension).Root;
                var package = new Package();
                ReadContainer(root, package);
                return package;
            }
            catch (Exception ex)
            {
                events?.OnError(this, ex.HResult, "Package", ex.Message, "", 0, "");
                return null;
            }
        }

        private static string StorePath(string path, string server)
        {
            var root = Environment.GetEnvironmentVariable("SSIS_PACKAGE_STORE") ?? ".";
            return Path.Combine(new[] { root, server }.Concat(path.Split('\\')).ToArray());
        }

        private static void ReadContainer(XElement element, DtsContainer container)
        {
            container.ID = (string)element.Attribute("ID") ?? Guid.NewGuid().ToString("B");
            container.Name = (string)element.Attribute("Name");
            container.Description = (string)element.Attribute("Description");
            container.Disable = (bool?)element.Attribute("Disable") ?? false;
            container.FailParentOnFailure = (bool?)element.Attribute("FailParentOnFailure") ?? false;
            if (container is TaskHost host)
            {
                host.HostType = Parse<DTSObjectHostType>((string)element.Attribute("HostType") ?? "Task");
                host.InnerObject = element.Elements().Select(ReadTask).FirstOrDefault();
            }
            else if (container is Sequence sequence)
            {
                foreach (var child in element.Elements().Where(e => e.Name != "PrecedenceConstraint"))
                {
                    var executable = child.Name == "TaskHost" ? new TaskHost()
                        : child.Name == "Sequence" ? new Sequence()
                        : child.Name == "ForLoop" ? (DtsContainer)new ForLoop()
                        : throw new InvalidDataException("Unknown executable " + child.Name);
                    ReadContainer(child, executable);
                    sequence.Executables.Add((Executable)executable);
                }
                foreach (var child in element.Elements("PrecedenceConstraint"))
                {
                    sequence.PrecedenceConstraints.Add(new PrecedenceConstraint
                    {
                        ID = (string)child.Attribute("ID"),
                        PrecedenceExecutable = Find(sequence, (string)child.Attribute("From")),
                        ConstrainedExecutable = Find(sequence, (string)child.Attribute("To")),
                        Expression = (string)child.Attribute("Expression"),
                        LogicalAnd = (bool?)child.Attribute("LogicalAnd") ?? true,
                        EvaluatesTrue = (bool?)child.Attribute("EvaluatesTrue") ?? true,
                        EvalOp = Parse<DTSPrecedenceEvalOp>((string)child.Attribute("EvalOp") ?? "Constraint"),
                        Value = Parse<DTSExecResult>((string)child.Attribute("Value") ?? "Success")
                    });
                }
            }
        }

        private static Executable Find(Sequence sequence, string id)
        {
            return sequence.Executables.FirstOrDefault(e => ((DtsContainer)e).ID == id);
        }

        /// <summary>
        /// A task element is named after its class; each attribute sets the property of its name, and
        /// each child element a list property from its Item elements.
        /// </summary>
        private static object ReadTask(XElement element)
        {
            var type = typeof(DatabaseMaintenanceBaseTask).Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == element.Name.LocalName && typeof(DatabaseMaintenanceBaseTask).IsAssignableFrom(t))
                ?? throw new InvalidDataException("Unknown task " + element.Name);
            var task = Activator.CreateInstance(type);
            foreach (var attribute in element.Attributes())
            {
                var property = type.GetProperty(attribute.Name.LocalName) ?? throw new InvalidDataException("Unknown property " + attribute.Name);
                var value = property.PropertyType.IsEnum
                    ? Enum.Parse(property.PropertyType, attribute.Value)
                    : Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture);
                property.SetValue(task, value);
            }
            foreach (var list in element.Elements())
            {
                var property = type.GetProperty(list.Name.LocalName) ?? throw new InvalidDataException("Unknown property " + list.Name);
                var items = list.Elements("Item").Select(i => i.Value).ToArray();
                property.SetValue(task, property.PropertyType == typeof(ArrayList) ? new ArrayList(items) : (object)items);
            }
            return task;
        }

        private static T Parse<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value);
        }
    }
}
