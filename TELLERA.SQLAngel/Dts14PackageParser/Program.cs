/*
 * Command-line entry that either lists the maintenance plan packages stored in MSDB on an SSIS
 * host or loads one named package and writes it to standard output as XML. Arguments go through
 * ParseArgs into Options, and Main picks the host and the mode. List walks folders recursively,
 * while Parse loads the package, hands it to PackageParser with the version-specific task parser,
 * and serializes the resulting DtsPackage. Usage, listings and every error go to standard error,
 * so standard output carries only the XML.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using TELLERA.SQLAngel.DtsBase;
using TELLERA.SQLAngel.DtsCommon;
using Microsoft.SqlServer.Dts.Runtime;

namespace TELLERA.SQLAngel.Dts14PackageParser
{
    internal class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                ShowUsage();
                return;
            }

            // Null means neither a package name nor /l was given.
            var options = ParseArgs(args);
            if(options == null)
            {
                ShowUsage();
                return;
            }

            // A dot names the local machine when /s is absent or empty.
            var serverName = string.IsNullOrEmpty(options.ServerName) ? "." : options.ServerName;

            try
            {
                var app = new Application();
                if (options.Listing)
                {
                    Console.Error.WriteLine(DtsCommon.Properties.Resources.AvailablePlans);
                    List(app, serverName, @"MSDB\Maintenance Plans");
                }
                else
                {
                    var packagePath = @"MSDB\Maintenance Plans\" + options.PkgName;
                    Parse(app, serverName, packagePath);
                }
            }
            catch (Exception ex)
            {
                // Any exception from listing, loading or serializing ends the run with only its
                // message printed.
                Console.Error.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Later arguments overwrite earlier ones. /l must match exactly, while /p and /s are found
        /// anywhere in an argument by Contains. Their value is the text between the first and
        /// second '=' with spaces trimmed: for example, /p=Nightly yields Nightly, and an argument
        /// without '=' is ignored.
        /// </summary>
        private static Options ParseArgs(string[] args)
        {
            var options = new Options();
            foreach (var arg in args)
            {
                if(arg.Equals("/l"))
                {
                    options.Listing = true;
                } 
                else
                {
                    if (arg.Contains("/p"))
                    {
                        var tempArray = arg.Split('=');
                        if (tempArray.Length > 1)
                            options.PkgName = tempArray[1].Trim();
                    }
                    if (arg.Contains("/s"))
                    {
                        var tempArray = arg.Split('=');
                        if (tempArray.Length > 1)
                            options.ServerName = tempArray[1].Trim();
                    }
                }
            }
            return string.IsNullOrEmpty(options.PkgName) && !options.Listing ? null : options;
        }

        private static void Parse(Application ssisApp, string ssisHost, string path)
        {
            if (ssisApp.ExistsOnDtsServer(path, ssisHost))
            {
                // SSIS errors raised while the package loads are printed to standard error through
                // WriteError.
                var listener = new SsisEventListener(WriteError);
                var package = ssisApp.LoadFromDtsServer(path, ssisHost, listener);

                if (package != null)
                {
                    var dtsHelper = new Dts14Helper();
                    // The same helper instance backs both the package parser and the task parser.
                    var packageParser = new PackageParser(new MaintenanceTask14Parser(dtsHelper), dtsHelper);

                    DtsPackage result;
                    try
                    {
                        result = packageParser.Parse(package);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(DtsCommon.Properties.Resources.ParsingOfPackageFailedDueTo, path, ex.Message);
                        // A failed parse is reported with the package path and produces no XML.
                        result = null;
                    }

                    if (result != null)
                    {
                        var serializer = new XmlSerializer(typeof (DtsPackage));
                        serializer.Serialize(Console.Out, result);
                    }
                }
                else
                {
                    Console.Error.WriteLine(DtsCommon.Properties.Resources.LoadingOfPackageDailed, path);
                }
            }
            else
            {
                Console.Error.WriteLine(DtsCommon.Properties.Resources.PackageIsNotFound, path);
            }
        }

        private static void WriteError(string message)
        {
            Console.Error.WriteLine(message);
        }

        private static void List(Application ssisApp, string ssisHost, string folder)
        {
            var packageInfos = ssisApp.GetDtsServerPackageInfos(folder, ssisHost);
            if (packageInfos.Count > 0)
            {
                var packageInfo = packageInfos.GetEnumerator();
                while (packageInfo.MoveNext())
                {
                    var cur = packageInfo.Current;
                    var path = string.Format("{0}\\{1}", folder, cur.Name);
                    // Only an entry whose flags equal Folder exactly is descended into, and its
                    // full path becomes the folder for the recursive call.
                    if (cur.Flags == DTSPackageInfoFlags.Folder)
                    {
                        List(ssisApp, ssisHost, path);
                    }
                    else
                    {
                        // Packages are printed as full paths under the starting folder, for
                        // example MSDB\Maintenance Plans\Nightly.
                        Console.Error.WriteLine(path);
                    }
                }
            }
        }

        private static void ShowUsage()
        { 
            Console.Error.WriteLine(DtsCommon.Properties.Resources.ShowUsage_Usage);
            Console.Error.WriteLine(DtsCommon.Properties.Resources.ShowUsage_CallFormat, typeof(Program).Assembly.GetName().Name);
            Console.Error.WriteLine(DtsCommon.Properties.Resources.ShowUsage_CmdHeader);
            Console.Error.WriteLine(DtsCommon.Properties.Resources.ShowUsage_CmdL);
            Console.Error.WriteLine(DtsCommon.Properties.Resources.ShowUsage_CmdP);
        }

        private class Options
        {
            public bool Listing;
            public string PkgName;
            public string ServerName;
        }
    }
}
