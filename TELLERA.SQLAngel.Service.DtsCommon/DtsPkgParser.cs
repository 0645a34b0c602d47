/*
 * Loads a maintenance-plan package by name from the package store on the local server through an
 * injected factory, and reports failure through LastError instead of throwing. Load builds the
 * package path and hands a new application object to LoadPackage, which checks that the package
 * exists before loading it.
 */
using System;

namespace TELLERA.SQLAngel.Service.DtsCommon
{
  public class DtsPkgParser : IDtsPkgParser
  {
    #region Public Members

    public DtsPkgParser(IDtsFactory factory)
    {
      if (factory == null)
        throw new ArgumentNullException("factory");

      _factory = factory;
    }

    public IDtsPackage Load(string packageName)
    {
      // Cleared first so a message left by an earlier call is not read as this call's failure.
      LastError = null;

      // For a package named Nightly the path becomes MSDB\Maintenance Plans\Nightly.
      string pkgPath = SqlFolder + "\\" + packageName;

      IDtsApplication ssisApp = _factory.CreateApplication();
      return LoadPackage(ssisApp, SsisHost, pkgPath);
    }

    public string LastError
    {
      get; private set;
    }
    #endregion

    #region Private Members

    private const string SqlFolder = @"MSDB\Maintenance Plans";

    private const string SsisHost = ".";

    private readonly IDtsFactory _factory;

    #region Error handling

    private void EnvironmentError(string msg)
    {
      LastError = msg;
    }
    #endregion
    #region DBHelper methods

    private IDtsPackage LoadPackage(IDtsApplication ssisApp, string ssisHost, string pkgPath)
    {
      IDtsPackage pkg = null;

      try
      {
        if (ssisApp.ExistsOnDtsServer(pkgPath, ssisHost))
        {
          // EnvironmentError is passed as the callback, so any message reported through it is
          // stored in LastError; a null return with LastError set marks a failed load.
          pkg = ssisApp.LoadFromDtsServer(pkgPath, ssisHost, new ErrorCallback(EnvironmentError));
        }
        else
        {
          LastError = string.Format("Package '{0}' is not found on {1}", pkgPath, ssisHost);
        }
      }
      catch (Exception exc)
      {
        LastError = exc.Message;
      }

      return pkg;
    }
    #endregion
    #endregion
  }
}
