using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FluentFTP;
using FluentFTP.Exceptions;
using TELLERA.Clouds.Engine.CloudContexts.Common.Classes;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Ftp.Classes
{
    /// <summary>
    /// The FTP client's calls under the FTP contexts; the remote path is made absolute as
    /// SftpBaseCloud makes it.
    /// </summary>
    public abstract class FtpBaseCloud : FileSessionCloud
    {
        protected FtpBaseCloud(FtpCloudConfig config, ICloudSession<FtpClient> session, ICloudLogger logger)
            : base(session, logger, Absolute(config), config.Separator)
        {
            Config = config;
            Client = session.Client;
        }

        private static string Absolute(FtpCloudConfig config)
        {
            if (!config.RemotePath.StartsWith(config.Separator))
            {
                config.RemotePath = config.Separator + config.RemotePath;
            }

            return config.RemotePath;
        }

        protected FtpCloudConfig Config { get; }

        protected FtpClient Client { get; }

        protected override bool IsAccessDenied(Exception exception)
        {
            return exception is FtpCommandException && exception.Message.IndexOf("denied", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        protected override Stream ReadStream(string remoteFile, long offset)
        {
            return Client.OpenRead(remoteFile, FtpDataType.Binary, offset);
        }

        protected override Stream WriteStream(string remoteFile)
        {
            return Client.OpenWrite(remoteFile, FtpDataType.Binary);
        }

        protected override long RemoteFileSize(string remoteFile)
        {
            return Client.FileExists(remoteFile) ? Client.GetFileSize(remoteFile) : -1;
        }

        protected override IEnumerable<CloudItemInfo> ListRemoteFolder(string folder)
        {
            return Client.GetListing(folder).Where(item => item.Type != FtpObjectType.Link).Select(item => item.Type == FtpObjectType.Directory
                ? new CloudItemInfo(item.Name, folder, item.Modified)
                : new CloudItemInfo(item.Name, folder, item.Size, item.Modified));
        }

        protected override bool RemoteFolderExists(string remotePath)
        {
            return Client.DirectoryExists(remotePath);
        }

        protected override void CreateRemoteFolder(string remotePath)
        {
            Client.CreateDirectory(remotePath);
        }

        protected override void DeleteRemoteFolder(string remotePath)
        {
            Client.DeleteDirectory(remotePath);
        }

        protected override void DeleteRemoteFile(string remoteFile)
        {
            Client.DeleteFile(remoteFile);
        }
    }
}
