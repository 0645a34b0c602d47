using System;
using System.Collections.Generic;
using System.IO;
using TELLERA.Clouds.Engine.CloudProvider.Enums;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Enums;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Helpers;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;

namespace TELLERA.Clouds.Engine.CloudContexts.Common.Classes
{
    /// <summary>
    /// The jobs of a storage whose session client reaches files by path (FTP, CIFS), done as
    /// SftpCloud and SftpStreamCloud do them on SFTP: names under the remote path, uploads that
    /// never overwrite, listings, downloads that refuse an existing local file, byte ranges, the
    /// permission test, a streamed upload and streamed reads by token. Every call goes through
    /// the session, and the client's permission errors become AccessDeniedCloudException. A
    /// storage supplies the client's calls.
    /// </summary>
    public abstract class FileSessionCloud : SessionCloudBase
    {
        private readonly BaseStreamCloudHelper _helper;
        private Stream _writer;

        protected FileSessionCloud(ICloudSession session, ICloudLogger logger, string remotePath, string separator)
            : base(session, logger)
        {
            RemotePath = remotePath ?? "";
            Separator = separator;
            _helper = new BaseStreamCloudHelper(response => OnCallback?.Invoke(response), OpenRemoteFile);
        }

        protected string RemotePath { get; }

        protected string Separator { get; }

        protected abstract bool IsAccessDenied(Exception exception);

        protected abstract Stream ReadStream(string remoteFile, long offset);

        /// <summary>
        /// A new remote file; the stream seeks when the storage can.
        /// </summary>
        protected abstract Stream WriteStream(string remoteFile);

        /// <summary>
        /// The remote file's size, or -1 when there is no such file.
        /// </summary>
        protected abstract long RemoteFileSize(string remoteFile);

        /// <summary>
        /// The files and folders directly in a folder, with the folder as their path.
        /// </summary>
        protected abstract IEnumerable<CloudItemInfo> ListRemoteFolder(string folder);

        protected abstract bool RemoteFolderExists(string remotePath);

        /// <summary>
        /// Creates the folder and any missing parents.
        /// </summary>
        protected abstract void CreateRemoteFolder(string remotePath);

        protected abstract void DeleteRemoteFolder(string remotePath);

        protected abstract void DeleteRemoteFile(string remoteFile);

        protected string CompleteName(string name)
        {
            return !name.StartsWith(RemotePath) ? JoinPath(RemotePath, name) : name;
        }

        public override string JoinPath(string path1, string path2)
        {
            return CloudFunx.Join(path1, path2, Separator);
        }

        protected T Execute<T>(Func<T> action, bool useAttempt = false)
        {
            return Session.Execute(() =>
            {
                try
                {
                    return action();
                }
                catch (Exception e) when (IsAccessDenied(e))
                {
                    throw new AccessDeniedCloudException(e);
                }
            }, useAttempt);
        }

        protected void Execute(Action action, bool useAttempt = false)
        {
            Execute(() =>
            {
                action();
                return true;
            }, useAttempt);
        }

        public void Break()
        {
            Logger.Warning("Aborting...");
            BreakVar = true;
            Session.Break();
        }

        public void BeforeExecution(CloudOperations operation)
        {
        }

        public void AfterExecution(CloudOperations operation)
        {
        }

        public void PrepareFolder(string path)
        {
            var remotePath = CompleteName(path);
            Logger.Info(string.Format(Resources.CreateFolder, remotePath));
            Execute(() => CreateRemoteFolder(remotePath));
        }

        public bool FolderExists(string path)
        {
            var remotePath = CompleteName(path);
            Logger.Info(Resources.CheckDir);
            return Execute(() => RemoteFolderExists(remotePath));
        }

        /// <summary>
        /// An empty path is ignored, so the remote path itself is never deleted.
        /// </summary>
        public void DeleteFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            var remotePath = CompleteName(path);
            Logger.Info(Resources.Delete_folder);
            Execute(() => DeleteRemoteFolder(remotePath));
        }

        public bool FileExists(string fileName)
        {
            return !string.IsNullOrEmpty(Path.GetFileName(fileName)) && GetFileSize(CompleteName(fileName)) >= 0;
        }

        protected long GetFileSize(string remoteFile)
        {
            Logger.Info(Resources.GetFileSize);
            return Execute(() => RemoteFileSize(remoteFile));
        }

        protected void DeleteFile(string remoteFile)
        {
            Logger.Info(Resources.Delete_file);
            Execute(() => DeleteRemoteFile(remoteFile));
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

            if (GetFileSize(remoteFile) >= 0)
            {
                throw new CloudException(string.Format(Resources.File_already_exists, remoteFile));
            }

            Logger.Info(string.Format(Resources.Upload_file_name_size, remoteFile, fileName.GetFileSize()));
            Execute(() =>
            {
                using (var local = File.OpenRead(fileName))
                using (var remote = WriteStream(remoteFile))
                {
                    Copy(local, remote, progress, () => BreakVar);
                }
            }, true);

            if (GetFileSize(remoteFile) != fileName.GetFileSize())
            {
                throw new CloudException(string.Format(Resources.DoUpload_Remote_file___0___size__is_not_equal_to_local_, remoteFile));
            }

            Logger.Info(string.Format(Resources.Uploading_File_upload_successfully, remoteFile));
        }

        public List<CloudItemInfo> List(string remotePath = null, bool recursive = false)
        {
            var folder = CompleteName(remotePath ?? "");
            Logger.Info(Resources.CheckFile);
            return Execute(() => ListFolder(folder, recursive));
        }

        private List<CloudItemInfo> ListFolder(string folder, bool recursive)
        {
            var result = new List<CloudItemInfo>();
            foreach (var item in ListRemoteFolder(folder))
            {
                result.Add(item);
                if (item.IsFolder && recursive)
                {
                    result.AddRange(ListFolder(JoinPath(folder, item.Name), true));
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
            Execute(() =>
            {
                using (var remote = ReadStream(remoteFile, 0))
                using (var local = File.Create(localFile))
                {
                    Copy(remote, local, progress, () => BreakVar);
                }
            }, true);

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
            return Execute(() =>
            {
                using (var remote = ReadStream(remoteFile, offset))
                {
                    return ReadBytes(remote, length);
                }
            }, true);
        }

        public event Action<CloudTestEventArgs> TestUpload;
        public event Action<CloudTestEventArgs> TestDownload;

        public CloudTestResult Test()
        {
            return RunTest(args => TestUpload?.Invoke(args), args => TestDownload?.Invoke(args), remote => DeleteFile(CompleteName(remote)));
        }

        public event Action<CloudResponse> OnCallback;

        public void StartUploadFileProcess(string remoteFileName, bool chunked)
        {
            _helper.StartUploadFileProcess(remoteFileName, chunked);
        }

        private void OpenRemoteFile(string remoteFileName)
        {
            var remoteFile = CompleteName(remoteFileName);
            if (GetFileSize(remoteFile) >= 0)
            {
                throw new CloudException(string.Format(Resources.File_already_exists, remoteFile));
            }

            Logger.Info(string.Format(Resources.Started_upload_file___0_, remoteFile));
            EnsureConnected();
            _writer = Execute(() => WriteStream(remoteFile));
        }

        /// <summary>
        /// Each part goes to its offset; where the storage cannot seek, parts must come in order.
        /// </summary>
        public void UploadPart(byte[] data, long offset)
        {
            if (_writer == null)
            {
                throw new CloudException(Resources.StreamProcess_Multipart_upload_is_not_started_);
            }

            if (_writer.CanSeek)
            {
                _writer.Position = offset;
            }
            else if (offset != _helper.CountOfReceivedBytes)
            {
                throw new CloudException(Resources.StreamProcess_Unexpected_cloud_stream_offset);
            }

            _helper.UploadPart(data, offset);
            Execute(() => _writer.Write(data, 0, data.Length));
        }

        public void FinishUpload()
        {
            _helper.FinishUpload();
            _writer?.Close();
            _writer = null;
            if (!InGroup && Session.IsConnected)
            {
                Session.Disconnect();
            }

            OnCallback?.Invoke(CloudResponse.Closed);
        }

        public int OpenRead(string fileName)
        {
            var remoteFile = CompleteName(fileName);
            if (GetFileSize(remoteFile) < 0)
            {
                throw new CloudException(Resources.File_not_found_on_the_cloud);
            }

            return OpenToken(remoteFile);
        }

        public byte[] Read(int token, long offset, int length)
        {
            var remoteFile = TokenFile(token);
            return ReadBytesFromFile(remoteFile, offset, length);
        }
    }
}
