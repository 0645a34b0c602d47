using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TELLERA.Clouds.Engine.CloudContexts.Amazon.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Amazon.Enums;
using TELLERA.Clouds.Engine.CloudContexts.Azure;
using TELLERA.Clouds.Engine.CloudContexts.Cifs;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudContexts.Ftp.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Sftp;
using TELLERA.Clouds.Engine.CloudProvider;
using TELLERA.Clouds.Engine.CloudProvider.Interfaces;
using TELLERA.Clouds.Engine.Core.Exceptions;
using Xunit;

namespace TELLERA.Tests
{
    /// <summary>
    /// SFTP against the OpenSSH server on 127.0.0.1:2222.
    /// </summary>
    public class SftpStorageTests : StorageTests
    {
        protected override ICloudConfig Config(bool wrongPassword = false) => new SftpCloudConfig
        {
            HostAddress = "127.0.0.1", Port = 2222, UserName = "backup-test",
            Password = wrongPassword ? "wrong" : "backup-secret", RemotePath = "/home/backup-test/" + Folder
        };


    }

    /// <summary>
    /// FTP against vsftpd on 127.0.0.1:2121.
    /// </summary>
    public class FtpStorageTests : StorageTests
    {
        protected override ICloudConfig Config(bool wrongPassword = false) => new FtpCloudConfig
        {
            HostAddress = "127.0.0.1", Port = 2121, UserName = "backup-test",
            Password = wrongPassword ? "wrong" : "backup-secret", RemotePath = "/home/backup-test/" + Folder
        };


    }

    /// <summary>
    /// A CIFS share, "backups", of Samba on 127.0.0.1:445.
    /// </summary>
    public class CifsStorageTests : StorageTests
    {
        protected override ICloudConfig Config(bool wrongPassword = false) => new CifsCloudConfig
        {
            Server = "127.0.0.1", Share = "backups", UserName = "backup-test",
            Password = wrongPassword ? "wrong" : "backup-secret", RemotePath = Folder
        };


    }

    /// <summary>
    /// S3 against s3rver on 127.0.0.1:4568, bucket "backups", with 1 KB parts; s3rver checks the
    /// access key, not the signature.
    /// </summary>
    public class S3StorageTests : StorageTests
    {
        protected override ICloudConfig Config(bool wrongPassword = false) => new S3CloudConfig
        {
            ServiceUrl = "http://127.0.0.1:4568", Protocol = S3Protocol.Http, AccessKey = wrongPassword ? "wrong" : "S3RVER",
            SecretKey = "S3RVER", Bucket = "backups", Path = Folder,
            MinPartSize = 1024, EncourageFileSize = 1024
        };



        [Fact]
        public void UploadsAFileOverThePartSizeInParts()
        {
            var file = Path.Combine(Path.GetTempPath(), Folder + ".bak");
            var content = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(file, content);
            var logger = new CloudSessionHelperTests.Logger();
            var config = (S3CloudConfig)Config();
            var provider = CloudProviderFactory.CreateCloudProvider(config, logger, null);

            Assert.Single(provider.Upload(new[] { file }));
            Assert.Equal(content.Skip(1000).Take(1500), provider.ReadBytesFromFile(Folder + "/" + Folder + ".bak", 1000, 1500));
            // No part but the last is under MinPartSize.
            Assert.Equal(new[] { "0", "1024", "2048" }, PartOffsets(logger));

            // Capped at MaxPartCount, the parts grow so that no remainder is left for one more.
            config.MaxPartCount = 2;
            var capped = Path.Combine(Path.GetTempPath(), Folder + "-capped.bak");
            File.WriteAllBytes(capped, content.Append((byte)1).ToArray());
            Assert.Single(provider.Upload(new[] { capped }));
            Assert.Equal(new[] { "0", "1501" }, PartOffsets(logger));
        }

        private static string[] PartOffsets(CloudSessionHelperTests.Logger logger)
        {
            var offsets = logger.Lines.Select(line => Regex.Match(line, @"^Part \d+ of .* \((\d+) bytes\)")).Where(match => match.Success)
                .Select(match => match.Groups[1].Value).ToArray();
            logger.Lines.Clear();
            return offsets;
        }

        [Fact]
        public void DeletingNoFilesSendsNothing()
        {
            var provider = WithFiles("a.bak");
            provider.Delete(new string[0]);
            Assert.Single(provider.List());
        }
    }

    /// <summary>
    /// Azure blobs against Azurite's blob service on 127.0.0.1:10000, a container a test. Azure
    /// overwrites an existing blob, and the emulator's key is fixed: its refusals are a missing blob
    /// and a key that is not Base64.
    /// </summary>
    public class AzureStorageTests : StorageTests
    {
        protected override ICloudConfig Config(bool wrongPassword = false) => new AzureCloudConfig
        {
            Emulator = !wrongPassword, AccountName = "devstoreaccount1", AccountKey = wrongPassword ? "not a key" : null, Container = Folder
        };



        [Fact]
        public void ListsTheContainers()
        {
            Assert.Contains(Folder, ((IContainerableCloudProvider)Provider()).GetContainerList());
        }

        [Fact]
        public override void RefusesAnExistingRemoteFileAndAMissingOne()
        {
            var provider = WithFiles("a.bak");
            var error = Assert.Throws<CloudException>(() => provider.Delete(new[] { "missing.bak" }));
            Assert.Equal("Cannot delete file from the server", error.Message);
            error = Assert.Throws<CloudException>(() => provider.Download("missing.bak", Path.GetTempPath(), false));
            Assert.Equal("Cannot find the file in the cloud.", error.Message);
        }

        [Fact]
        public override void AWrongPasswordEndsInACloudException()
        {
            Assert.Equal("Account key is not valid", Assert.Throws<CloudException>(() => Provider(wrongPassword: true).Test()).Message);
        }
    }
}
