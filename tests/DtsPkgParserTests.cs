using System;
using System.Collections.Generic;
using System.Linq;
using TELLERA.SQLAngel.Service.DtsCommon;
using Xunit;

namespace TELLERA.Tests
{
    public class DtsPkgParserTests
    {
        private class Package : IDtsPackage
        {
            public IEnumerable<IDtsExecutable> Executables => Enumerable.Empty<IDtsExecutable>();
        }

        // An application over a store of named packages, as the SSIS runtime gives one to the parser.
        private class Application : IDtsApplication
        {
            public readonly Dictionary<string, IDtsPackage> Store = new Dictionary<string, IDtsPackage>();
            public string LoadError;
            public Exception Failure;

            public bool ExistsOnDtsServer(string pkgPath, string ssisHost) =>
                Failure == null ? Store.ContainsKey(pkgPath) : throw Failure;

            public IDtsPackage LoadFromDtsServer(string pkgPath, string ssisHost, ErrorCallback errorCallback)
            {
                if (LoadError == null) return Store[pkgPath];
                errorCallback(LoadError);
                return null;
            }
        }

        private class Factory : IDtsFactory
        {
            public readonly Application App = new Application();
            public IDtsApplication CreateApplication() => App;
        }

        private readonly Factory _factory = new Factory();
        private readonly DtsPkgParser _parser;

        public DtsPkgParserTests()
        {
            _parser = new DtsPkgParser(_factory);
        }

        [Fact]
        public void LoadsAPlanFromTheMaintenancePlansFolder()
        {
            var package = new Package();
            _factory.App.Store[@"MSDB\Maintenance Plans\Nightly"] = package;

            Assert.Same(package, _parser.Load("Nightly"));
            Assert.Null(_parser.LastError);
        }

        [Fact]
        public void MissingPlanNamesThePathAndTheHost()
        {
            Assert.Null(_parser.Load("Weekly"));
            Assert.Equal(@"Package 'MSDB\Maintenance Plans\Weekly' is not found on .", _parser.LastError);
        }

        [Fact]
        public void LoadErrorsComeThroughTheCallback()
        {
            _factory.App.Store[@"MSDB\Maintenance Plans\Nightly"] = new Package();
            _factory.App.LoadError = "The package is corrupt";

            Assert.Null(_parser.Load("Nightly"));
            Assert.Equal("The package is corrupt", _parser.LastError);
        }

        [Fact]
        public void ApplicationExceptionIsKeptAsLastErrorAndClearedByTheNextCall()
        {
            _factory.App.Failure = new InvalidOperationException("The service is not running");
            Assert.Null(_parser.Load("Nightly"));
            Assert.Equal("The service is not running", _parser.LastError);

            _factory.App.Failure = null;
            _factory.App.Store[@"MSDB\Maintenance Plans\Nightly"] = new Package();
            Assert.NotNull(_parser.Load("Nightly"));
            Assert.Null(_parser.LastError);
        }
    }
}
