using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SMBLibrary;
using FileAttributes = SMBLibrary.FileAttributes;
using TELLERA.Clouds.Engine.CloudContexts.Common.Classes;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Cifs
{
    /// <summary>
    /// The share client's calls under the CIFS contexts; names are relative to the share.
    /// </summary>
    public abstract class CifsBaseCloud : FileSessionCloud
    {
        protected CifsBaseCloud(CifsCloudConfig config, ICloudSession<CifsClient> session, ICloudLogger logger)
            : base(session, logger, config.RemotePath, config.Separator)
        {
            Config = config;
            Client = session.Client;
        }

        protected CifsCloudConfig Config { get; }

        protected CifsClient Client { get; }

        protected override bool IsAccessDenied(Exception exception)
        {
            return exception is UnauthorizedAccessException;
        }

        protected override Stream ReadStream(string remoteFile, long offset)
        {
            var stream = Client.OpenRead(remoteFile);
            stream.Position = offset;
            return stream;
        }

        protected override Stream WriteStream(string remoteFile)
        {
            return Client.OpenWrite(remoteFile);
        }

        protected override long RemoteFileSize(string remoteFile)
        {
            var info = Client.GetInfo(remoteFile);
            return info == null || info.Directory ? -1 : info.EndOfFile;
        }

        protected override IEnumerable<CloudItemInfo> ListRemoteFolder(string folder)
        {
            return Client.ListDirectory(folder).Select(item => (item.FileAttributes & FileAttributes.Directory) != 0
                ? new CloudItemInfo(item.FileName, folder, item.LastWriteTime.ToUniversalTime())
                : new CloudItemInfo(item.FileName, folder, item.EndOfFile, item.LastWriteTime.ToUniversalTime()));
        }

        protected override bool RemoteFolderExists(string remotePath)
        {
            return Client.GetInfo(remotePath)?.Directory == true;
        }

        /// <summary>
        /// Creates each missing level of the path in turn.
        /// </summary>
        protected override void CreateRemoteFolder(string remotePath)
        {
            var path = "";
            foreach (var folder in remotePath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                path = JoinPath(path, folder);
                if (!RemoteFolderExists(path))
                {
                    Client.CreateDirectory(path);
                }
            }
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
