using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renci.SshNet.Common;
using TELLERA.Clouds.Engine.CloudContexts.Common.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudProvider.Enums;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;

namespace TELLERA.Clouds.Engine.CloudContexts.Sftp
{
    /// <summary>
    /// Uploads, lists, downloads and deletes files on an SFTP server, each operation in a session
    /// of its own unless a group keeps one open.
    /// </summary>
    public class SftpCloud : SftpBaseCloud, ICloudContext
    {
        public SftpCloud(SftpCloudConfig config, ICloudSession<SftpClientBridge> session, ICloudLogger logger)
            : base(config, session, logger)
        {
        }

        public event Action<CloudTestEventArgs> TestUpload;
        public event Action<CloudTestEventArgs> TestDownload;

        public void BeforeExecution(CloudOperations operation)
        {
        }

        public void AfterExecution(CloudOperations operation)
        {
        }

        /// <summary>
        /// Never overwrites: an existing remote file stops the upload before any data is sent.
        /// </summary>
        public void UploadSingleFile(string fileName, string remotePath, ICloudProgressCalculator progress)
        {
            var remoteFile = CompleteName(JoinPath(remotePath, Path.GetFileName(fileName)));
            if (BreakVar)
            {
                throw new AbortCloudException();
            }

            if (IsFileExists(remoteFile))
            {
                throw new CloudException(string.Format(Resources.File_already_exists, remoteFile));
            }

            Logger.Info(string.Format(Resources.Upload_file_name_size, remoteFile, fileName.GetFileSize()));
            Session.Execute(() => WithAccessCheck(() =>
            {
                using (var local = File.OpenRead(fileName))
                using (var remote = Client.OpenWrite(remoteFile))
                {
                    Copy(local, remote, progress, () => BreakVar);
                }
            }), true);

            if (!IsFileSizeEqual(fileName, remoteFile))
            {
                throw new CloudException(string.Format(Resources.DoUpload_Remote_file___0___size__is_not_equal_to_local_, remoteFile));
            }

            Logger.Info(string.Format(Resources.Uploading_File_upload_successfully, remoteFile));
        }

        /// <summary>
        /// Items carry the full remote folder as their path.
        /// </summary>
        public List<CloudItemInfo> List(string remotePath = null, bool recursive = false)
        {
            var folder = CompleteName(remotePath ?? "");
            Logger.Info(Resources.CheckFile);
            return Session.Execute(() => WithAccessCheck(() => ListFolder(folder, recursive)));
        }

        private List<CloudItemInfo> ListFolder(string folder, bool recursive)
        {
            var result = new List<CloudItemInfo>();
            foreach (var item in Client.ListDirectory(folder).Where(item => item.Name != "." && item.Name != ".."))
            {
                if (item.IsDirectory)
                {
                    result.Add(new CloudItemInfo(item.Name, folder, item.LastWriteTimeUtc));
                    if (recursive)
                    {
                        result.AddRange(ListFolder(JoinPath(folder, item.Name), true));
                    }
                }
                else if (item.IsRegularFile)
                {
                    result.Add(new CloudItemInfo(item.Name, folder, item.Length, item.LastWriteTimeUtc));
                }
            }

            return result;
        }

        /// <summary>
        /// Refuses a local file that exists; the local size must equal the listed one.
        /// </summary>
        public void DownloadSingleFile(CloudItemInfo fileInfo, string localPath, ICloudProgressCalculator progress)
        {
            var remoteFile = CompleteName(JoinPath(fileInfo.Path, fileInfo.Name));
            var localFile = Path.Combine(localPath, fileInfo.Name);
            if (File.Exists(localFile))
            {
                throw new FileAlreadyExistsCloudException(localFile);
            }

            Logger.Info(Resources.DownloadFile_Start_downloading_file);
            Session.Execute(() => WithAccessCheck(() =>
            {
                using (var remote = Client.OpenRead(remoteFile))
                using (var local = File.Create(localFile))
                {
                    Copy(remote, local, progress, () => BreakVar);
                }
            }), true);

            if (localFile.GetFileSize() != fileInfo.FileSize)
            {
                throw new CloudException(string.Format(Resources.DoUpload_Remote_file___0___size__is_not_equal_to_local_, remoteFile));
            }

            Logger.Info(Resources.DownloadFile_Downloading_finished_successfully);
        }

        public void Delete(IEnumerable<string> files)
        {
            if (files == null)
            {
                return;
            }

            foreach (var file in files)
            {
                DeleteFile(CompleteName(file));
            }
        }

        public override byte[] ReadBytesFromFile(string remoteFileName, long offset, int length)
        {
            var remoteFile = CompleteName(remoteFileName);
            return Session.Execute(() => WithAccessCheck(() =>
            {
                using (var remote = Client.OpenRead(remoteFile))
                {
                    remote.Seek(offset, SeekOrigin.Begin);
                    return ReadBytes(remote, length);
                }
            }), true);
        }

        public CloudTestResult Test()
        {
            return RunTest(args => TestUpload?.Invoke(args), args => TestDownload?.Invoke(args), remote => DeleteFile(CompleteName(remote)));
        }

        internal static T WithAccessCheck<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SftpPermissionDeniedException e)
            {
                throw new AccessDeniedCloudException(e);
            }
        }

        internal static void WithAccessCheck(Action action)
        {
            WithAccessCheck(() =>
            {
                action();
                return true;
            });
        }
    }
}
