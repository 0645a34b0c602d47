using TELLERA.Clouds.Engine.CloudContexts.Cifs;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudContexts.Ftp.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Sftp;
using TELLERA.Clouds.Engine.Core;
using TELLERA.Clouds.Engine.Core.Interfaces;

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

        protected override ICloudContext Context(ICloudConfig config) =>
            new SftpCloud((SftpCloudConfig)config, (ICloudSession<SftpClientBridge>)CloudCoreFactory.CreateCloudSession(config, Logger), Logger);

        protected override ICloudStreamContext StreamContext(ICloudConfig config) =>
            new SftpStreamCloud((SftpCloudConfig)config, new SftpSession(config, Logger), Logger);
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

        protected override ICloudContext Context(ICloudConfig config) =>
            new FtpCloud((FtpCloudConfig)config, (ICloudSession<FluentFTP.FtpClient>)CloudCoreFactory.CreateCloudSession(config, Logger), Logger);

        protected override ICloudStreamContext StreamContext(ICloudConfig config) =>
            new FtpStreamCloud((FtpCloudConfig)config, new FtpSession(config, Logger), Logger);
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

        protected override ICloudContext Context(ICloudConfig config) =>
            new CifsCloud((CifsCloudConfig)config, (ICloudSession<CifsClient>)CloudCoreFactory.CreateCloudSession(config, Logger), Logger);

        protected override ICloudStreamContext StreamContext(ICloudConfig config) =>
            new CifsStreamCloud((CifsCloudConfig)config, new CifsSession((CifsCloudConfig)config, Logger), Logger);
    }
}
