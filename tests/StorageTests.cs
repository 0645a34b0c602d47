using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudProvider;
using TELLERA.Clouds.Engine.CloudProvider.Interfaces;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Enums;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Helpers;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.OAuthorization.Interfaces;
using Xunit;

namespace TELLERA.Tests
{
    /// <summary>
    /// The jobs of one storage type, through the providers that CloudProviderFactory builds, as the
    /// library's callers get them, against the real server that the README's test command starts. Each test
    /// works in a remote folder of its own.
    /// </summary>
    public abstract class StorageTests
    {
        protected static readonly ICloudLogger Logger = new EmptyLoggerStub();
        protected readonly string Folder = Guid.NewGuid().ToString("N");
        private readonly string _local = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<int> _progress = new List<int>();

        static StorageTests()
        {
            CloudConsts.DebugMode = true;
        }

        /// <summary>
        /// A config whose remote path is this test's folder; a wrong password when asked.
        /// </summary>
        protected abstract ICloudConfig Config(bool wrongPassword = false);

        /// <summary>
        /// The caller's sign-in credentials, for the storage types that sign in.
        /// </summary>
        protected virtual IOAuthorizationCredentials Credentials => null;

        protected ICloudProvider Provider(bool wrongPassword = false)
        {
            var provider = CloudProviderFactory.CreateCloudProvider(Config(wrongPassword), Logger, Credentials);
            provider.Progress += _progress.Add;
            return provider;
        }

        private ICloudStreamProvider StreamProvider() => CloudProviderFactory.CreateCloudStreamProvider(Config(), Logger, Credentials);

        protected StorageTests()
        {
            Provider().PrepareFolder("");
        }

        private string LocalFile(string name, string content)
        {
            var file = Path.Combine(_local, name);
            File.WriteAllText(file, content);
            return file;
        }

        protected ICloudProvider WithFiles(params string[] names)
        {
            var provider = Provider();
            Assert.Equal(names.Length, provider.Upload(names.Select(name => LocalFile(name, "content of " + name)).ToList()).Count);
            return provider;
        }

        [Fact]
        public void UploadsFilesWithProgress()
        {
            var provider = WithFiles("a.bak", "b.bak");

            Assert.Equal(100, _progress.Last());
            Assert.Contains(50, _progress);
            Assert.True(provider.FileExists("a.bak"));
            Assert.False(provider.FileExists("c.bak"));
        }

        [Fact]
        public void ListsAFolderAndItsSubfolders()
        {
            var provider = WithFiles("a.bak");
            provider.PrepareFolder("sub");
            provider.Upload(new List<string> { LocalFile("b.bak", "bb") }, "sub");

            Assert.Equal(new[] { "a.bak:16", "sub:0" }, provider.List().Select(i => i.Name + ":" + i.FileSize).OrderBy(n => n));
            Assert.Equal(new[] { "a.bak", "b.bak", "sub" }, provider.List(null, true).Select(i => i.Name).OrderBy(n => n));
            Assert.Equal("b.bak", provider.List("sub").Single().Name);
        }

        [Fact]
        public void DownloadMovesAnExistingLocalCopyAside()
        {
            var provider = WithFiles("a.bak");
            var target = Directory.CreateDirectory(Path.Combine(_local, "restore")).FullName;
            File.WriteAllText(Path.Combine(target, "a.bak"), "old copy");

            var files = provider.Download("a.bak", target, false);

            Assert.Equal(new[] { Path.Combine(target, "a.bak") }, files);
            Assert.Equal("content of a.bak", File.ReadAllText(files[0]));
            Assert.Equal("old copy", File.ReadAllText(Path.Combine(target, "a", "a.bak")));
        }

        [Fact]
        public void DeletesFiles()
        {
            var provider = WithFiles("a.bak", "b.bak", "c.bak", "d.bak");
            provider.Delete(new[] { "a.bak" });
            Assert.Equal(3, provider.List().Count);
            provider.Delete(new[] { "b.bak", "c.bak" });
            Assert.Equal("d.bak", provider.List().Single().Name);
        }

        [Fact]
        public void PreparesChecksAndDeletesAFolder()
        {
            var provider = Provider();
            Assert.False(provider.FolderExists("x"));
            provider.PrepareFolder("x");
            provider.Upload(new List<string> { LocalFile("a.bak", "a") }, "x");
            Assert.True(provider.FolderExists("x"));
            provider.Delete(new[] { "x/a.bak" });
            provider.DeleteFolder("x");
            Assert.False(provider.FolderExists("x"));
        }

        [Fact]
        public void ReadsAByteRange()
        {
            var provider = WithFiles("a.bak");
            var file = provider.List().Single();
            Assert.Equal("tent", Encoding.UTF8.GetString(provider.ReadBytesFromFile(string.IsNullOrEmpty(file.Path) ? file.Name : file.Path + "/" + file.Name, 3, 4)));
            Assert.Equal("a.bak", Encoding.UTF8.GetString(provider.ReadBytesFromFile(file, 11, 5)));
            Assert.ThrowsAny<CloudException>(() => provider.ReadBytesFromFile(file, 10, 10));
        }

        [Fact]
        public void PermissionTestAllowsWriteReadAndDelete()
        {
            var result = Provider().Test();

            Assert.Null(result.Error);
            Assert.True(result.Success);
            Assert.All(result.AccessRights, right => Assert.Equal(AccessControlType.Allow, right.Status));
            Assert.Empty(Provider().List());
        }

        [Fact]
        public void StreamedUploadJoinsThePartsAndIsReadBack()
        {
            var stream = StreamProvider();
            var responses = new List<CloudResponse>();
            var errors = new List<Exception>();
            stream.OnCallback += (response, task) => responses.Add(response);
            stream.OnExceptionThrown += (error, task) => errors.Add(error);

            stream.StartUploadFileProcess("joined.bak", true, "test", 7);
            stream.CloudWriterCommandProcessor(CloudWriterCommands.Upload, new CloudUploadData { Data = Encoding.UTF8.GetBytes("first,"), Offset = 0 });
            stream.CloudWriterCommandProcessor(CloudWriterCommands.Upload, new CloudUploadData { Data = Encoding.UTF8.GetBytes("second,"), Offset = 6 });
            stream.CloudWriterCommandProcessor(CloudWriterCommands.Upload, new CloudUploadData { Data = Encoding.UTF8.GetBytes("third"), Offset = 13 });
            stream.CloudWriterCommandProcessor(CloudWriterCommands.Close, null);

            Assert.Empty(errors);
            Assert.Equal(new List<CloudResponse> { CloudResponse.Started, CloudResponse.Closed }, responses);
            Assert.True(stream.PartSize > 0);

            var token = stream.OpenRead("joined.bak");
            Assert.Equal("first,second,third", Encoding.UTF8.GetString(stream.Read(token, 0, 18)));
            Assert.Equal("second", Encoding.UTF8.GetString(stream.Read(token, 6, 6)));
            stream.Close(token);
            Assert.Throws<UnknownTokenCloudException>(() => stream.Read(token, 0, 1));
        }

        [Fact]
        public virtual void RefusesAnExistingRemoteFileAndAMissingOne()
        {
            var provider = WithFiles("a.bak");
            Assert.Empty(provider.Upload(new List<string> { LocalFile("a.bak", "again") }));
            Assert.Equal("content of a.bak", Encoding.UTF8.GetString(provider.ReadBytesFromFile(provider.List().Single(), 0, 16)));

            var error = Assert.Throws<CloudException>(() => provider.Download("missing.bak", Path.Combine(_local, "restore"), false));
            Assert.Equal("Cannot find the file in the cloud.", error.Message);
        }

        [Fact]
        public virtual void AWrongPasswordEndsInACloudException()
        {
            Assert.ThrowsAny<CloudException>(() => Provider(wrongPassword: true).List());
        }
    }
}
