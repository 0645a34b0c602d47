using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TELLERA.Clouds.Engine.CloudContexts.Common.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudProvider.Enums;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;
using TELLERA.OAuthorization.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Dropbox.Classes
{
    /// <summary>
    /// Uploads (in one call up to CloudConsts.BufferSize, else through an upload session), lists
    /// with the listing's continuation, downloads in ranges, deletes and tests permissions on
    /// Dropbox.
    /// </summary>
    public class DropboxCloud : DropboxBaseCloud, ICloudContext
    {
        public DropboxCloud(DropboxCloudConfig config, ICloudLogger logger, IOAuthorizationCredentials oAuthCredentials)
            : base(config, logger, oAuthCredentials)
        {
        }

        public event Action<CloudTestEventArgs>? TestUpload;
        public event Action<CloudTestEventArgs>? TestDownload;

        /// <summary>
        /// The token refresh timer runs only between BeforeExecution and AfterExecution.
        /// </summary>
        public void BeforeExecution(CloudOperations operation)
        {
            StartRefreshTimer();
        }

        public void AfterExecution(CloudOperations operation)
        {
            StopRefreshTimer();
        }

        /// <summary>
        /// Never overwrites, and refuses an empty file, which Dropbox does not keep.
        /// </summary>
        public void UploadSingleFile(string fileName, string remotePath, ICloudProgressCalculator progress)
        {
            var remoteFile = CompleteName(JoinPath(remotePath, Path.GetFileName(fileName)));
            var fileSize = fileName.GetFileSize();
            if (BreakVar)
            {
                throw new AbortCloudException();
            }

            if (fileSize == 0)
            {
                throw new CloudException(Resources.DropboxCloud_UploadSingleFile_The_file_must_not_be_empty_);
            }

            if (FileExists(remoteFile))
            {
                throw new CloudException(string.Format(Resources.File_already_exists, remoteFile));
            }

            Logger.Info(string.Format(Resources.Upload_file_name_size, remoteFile, fileSize));
            var commit = new { path = ToDropboxPath(remoteFile), mode = "add", autorename = false };
            JObject? metadata = null;
            string? sessionId = null;
            using (var file = File.OpenRead(fileName))
            {
                var buffer = new byte[CloudConsts.BufferSize];
                long offset = 0;
                int read;
                while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (BreakVar)
                    {
                        throw new AbortCloudException(string.Format(Resources.DoUpload___0___upload_is_aborted_, remoteFile));
                    }

                    var part = buffer.Take(read).ToArray();
                    var last = offset + read == fileSize;
                    var cursor = new { session_id = sessionId, offset };
                    metadata = Execute(() => last && sessionId == null ? Client.Upload("files/upload", commit, part)
                        : last ? Client.Upload("files/upload_session/finish", new { cursor, commit }, part)
                        : sessionId == null ? Client.Upload("files/upload_session/start", new { close = false }, part)
                        : Client.Upload("files/upload_session/append_v2", new { cursor, close = false }, part));
                    sessionId ??= (string?)metadata["session_id"];
                    offset += read;
                    progress.ReduceFile(read);
                }
            }

            if ((long?)metadata?["size"] != fileSize)
            {
                throw new CloudException(string.Format(Resources.DoUpload_Remote_file___0___size__is_not_equal_to_local_, remoteFile));
            }

            Logger.Info(string.Format(Resources.Uploading_File_upload_successfully, remoteFile));
        }

        /// <summary>
        /// Items carry their folder's full path as their path.
        /// </summary>
        public List<CloudItemInfo> List(string? remotePath = null, bool recursive = false)
        {
            var folder = CompleteName(remotePath ?? "");
            Logger.Info(Resources.CheckFile);
            var result = new List<CloudItemInfo>();
            var page = Execute(() => Client.Rpc("files/list_folder", new { path = ToDropboxPath(folder), recursive }));
            while (true)
            {
                foreach (var entry in page["entries"]!)
                {
                    var path = (string)entry["path_display"]!;
                    CloudFunx.Split(path, out var parent, out var name);
                    if (path == folder)
                    {
                        continue;
                    }

                    if ((string?)entry[".tag"] == "folder")
                    {
                        result.Add(new CloudItemInfo(name, parent));
                    }
                    else
                    {
                        result.Add(new CloudItemInfo(name, parent, (long)entry["size"]!, (DateTime)entry["server_modified"]!));
                    }
                }

                if (!(bool)page["has_more"]!)
                {
                    break;
                }

                var cursor = (string?)page["cursor"];
                page = Execute(() => Client.Rpc("files/list_folder/continue", new { cursor }));
            }

            Logger.Info(string.Format(Resources.files_found_in_the_cloud, result.Count));
            return result;
        }

        /// <summary>
        /// Refuses a local file that exists; downloads in buffer-sized ranges and checks the size.
        /// </summary>
        public void DownloadSingleFile(CloudItemInfo fileInfo, string localPath, ICloudProgressCalculator progress)
        {
            var remoteFile = CompleteName(JoinPath(fileInfo.Path, fileInfo.Name));
            var localFile = Path.Combine(localPath, fileInfo.Name);
            if (File.Exists(localFile))
            {
                throw new FileAlreadyExistsCloudException(localFile);
            }

            Logger.Info(string.Format(Resources.DownloadFile_Start_downloading_file, remoteFile));
            using (var file = File.Create(localFile))
            {
                for (long offset = 0; offset < fileInfo.FileSize; offset += CloudConsts.BufferSize)
                {
                    if (BreakVar)
                    {
                        throw new AbortCloudException();
                    }

                    var part = ReadRange(remoteFile, offset, (int)Math.Min(CloudConsts.BufferSize, fileInfo.FileSize - offset));
                    file.Write(part, 0, part.Length);
                    progress.ReduceFile(part.Length);
                }
            }

            if (localFile.GetFileSize() != fileInfo.FileSize)
            {
                throw new CloudException(string.Format(Resources.DoUpload_Remote_file___0___size__is_not_equal_to_local_, remoteFile));
            }

            Logger.Info(Resources.DownloadFile_Downloading_finished_successfully);
        }

        public void Delete(IEnumerable<string>? files)
        {
            if (files == null)
            {
                return;
            }

            foreach (var file in files.Select(CompleteName))
            {
                Logger.Info(string.Format(Resources.Delete_file, file));
                DeleteItem(file);
            }
        }

        public override byte[] ReadBytesFromFile(string remoteFileName, long offset, int length)
        {
            return ReadRange(CompleteName(remoteFileName), offset, length);
        }

        public CloudTestResult Test()
        {
            return RunTest(args => TestUpload?.Invoke(args), args => TestDownload?.Invoke(args), remote => Delete(new[] { remote }));
        }
    }
}
