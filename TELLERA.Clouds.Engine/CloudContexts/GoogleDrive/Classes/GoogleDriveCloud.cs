/*
 * Uploads, downloads, partially reads, lists and deletes Google Drive files, and runs an access
 * test, on top of GoogleDriveBaseCloud, whose Client, Logger, Config and BreakVar it uses. Network
 * steps run inside CloudSessionHelper.DoInAttempt, with the short attempt list for metadata
 * lookups and listing and the long list for data transfers. Each step turns a
 * GoogleCloudServiceException with code 403 into AccessDeniedCloudException and rethrows the rest.
 * Whole-file transfers move data in pieces of at most CloudConsts.BufferSize bytes and finish by
 * comparing the local MD5 with the checksum Drive reports. Listings page through a folder by
 * modification time, newest first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using TELLERA.Clouds.Engine.CloudContexts.Common.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Exceptions;
using TELLERA.Clouds.Engine.CloudProvider.Enums;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Helpers;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;
using TELLERA.OAuthorization.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes
{
    /// <summary>
    /// Callers are expected to wrap operations in BeforeExecution and AfterExecution, which start
    /// and stop the base class refresh timer; Test raises TestUpload and TestDownload so that
    /// whoever subscribes does the actual transfer.
    /// </summary>
    public class GoogleDriveCloud : GoogleDriveBaseCloud, ICloudContext
    {
        public event Action<CloudTestEventArgs>? TestUpload;
        public event Action<CloudTestEventArgs>? TestDownload;

        /// <summary>
        /// Attempt schedules handed to DoInAttempt: the short one for quick metadata calls, the
        /// long one for byte transfers.
        /// </summary>
        private readonly int[] _attemptsShortList = CloudConsts.AttemptsShortList;
        private readonly int[] _attemptsLongList = CloudConsts.Attempts;

        public GoogleDriveCloud(GoogleDriveCloudConfig config, ICloudLogger logger, IOAuthorizationCredentials oAuthCredentials) : base(config, logger, oAuthCredentials)
        {
        }

        /// <summary>
        /// Sends the file in chunks to an upload session URL from StartUploadSession, then looks
        /// the file up again by name to get full metadata. It throws CloudException when no session
        /// URL is returned.
        /// </summary>
        private GoogleDriveCloudItem ResumableUpload(string localName, string remoteName, long fileSize,
            ICloudProgressCalculator progress)
        {
            // Declared outside the retried lambda, so if DoInAttempt runs the action again, the
            // reopened file is read from the last byte sent rather than from zero.
            long transferredBytes = 0;
            int bufferSize = CloudConsts.BufferSize;
            GoogleDriveCloudItem? fullDataItem = null;
            GoogleDriveCloudItem? item = null;
            var uploadUrl = StartUploadSession(remoteName);
            if (string.IsNullOrEmpty(uploadUrl))
                throw new CloudException(Resources.Cannot_get_upload_url_);
            Logger.Info(Resources.Upload_session_created_);
            CloudSessionHelper.DoInAttempt(() =>
            {
                try
                {
                    using (var filestream = File.OpenRead(localName))
                    {
                        while (transferredBytes < filestream.Length)
                        {
                            if (BreakVar)
                                throw new AbortCloudException();

                            // Shrinks the final chunk to what is left. For example, with 2,500
                            // bytes left and a 1,000-byte buffer, the chunks are 1,000, 1,000 and
                            // 500.
                            if (filestream.Position + bufferSize > filestream.Length)
                                bufferSize = (int) (filestream.Length - filestream.Position);
                            var buffer = new byte[bufferSize];

                            filestream.Position = transferredBytes;
                            var readedBytes = filestream.Read(buffer, 0, bufferSize);
                            // The end offset is exclusive here; the request factory turns it into
                            // an inclusive Content-Range end.
                            item = Client.UploadFilePart(fileSize, transferredBytes, transferredBytes + readedBytes,
                                buffer, uploadUrl);
                            transferredBytes += readedBytes;
                            progress.ReduceFile(readedBytes);
                        }
                    }

                    // Workaround (client.getCloudItem doesn't return full metadata after resumable upload)
                    SplitPath(CompleteName(remoteName), out var parent, out var file);
                    fullDataItem = Client.GetCloudItem(parent, file, false);
                    // A different id means the name lookup found some other file with the same
                    // name, so its metadata cannot be trusted for the MD5 check.
                    if (item?.Id != fullDataItem.Id)
                        throw new Exception(Resources
                            .GoogleDriveStreamCloud_StreamProcess_Id_has_been_changed_after_upload);
                }
                catch (GoogleCloudServiceException e)
                {
                    if (e.Code == 403)
                        throw new AccessDeniedCloudException(e.Message);
                    throw;
                }
            }, Logger, () => BreakVar, _attemptsLongList, OnConnectionAttempt);

            return fullDataItem;
        }

        /// <summary>
        /// Reads the whole file into one array and sends it with the base class SimpleUpload
        /// overload; used only for files smaller than CloudConsts.BufferSize, so the int casts stay
        /// in range.
        /// </summary>
        private GoogleDriveCloudItem SimpleUpload(string localName, string remoteName, long fileSize)
        {
            using (var fileStream = File.OpenRead(localName))
            {
                var buffer = new byte[fileSize];
                var readed = 0;
                while (readed != fileSize)
                {
                    readed += fileStream.Read(buffer, readed, (int) fileSize - readed);
                    // A read of zero bytes on the first pass leaves readed at 0 and stops the
                    // loop, which would otherwise spin forever on a shortened file.
                    if (readed == 0 || readed > fileSize)
                    {
                        throw new CloudException(string.Format(
                            Resources.Cannot_read_from_filestream__Read_bytes__0___1_, readed, fileSize));
                    }
                }

                return SimpleUpload(remoteName, fileSize, buffer);
            }
        }

        /// <summary>
        /// An empty or null path means the configured root, which is used exactly as stored; any
        /// other path goes through CompleteName.
        /// </summary>
        private string EnsurePath(string? path)
        {
            if (string.IsNullOrEmpty(path))
                return Config.Path;
            return CompleteName(path);
        }

        /// <summary>
        /// Lazily yields files and folders, descending into every subfolder because the recursive
        /// call keeps the default true. Paging works as in List.
        /// </summary>
        private IEnumerable<CloudItemInfo> ListFolder(string path, bool recursive = true)
        {
            var currentDate = new DateTime();
            var coll = Client.Listing(path, currentDate);

            while (coll.Count > 0)
            {
                foreach (var item in coll)
                {
                    switch (item.Type)
                    {
                        case Enums.GoogleItemType.File:
                            yield return new CloudItemInfo(item.Name, path, item.Size, item.ModifyDate);
                            break;
                        case Enums.GoogleItemType.Folder:
                            // Avoids a double slash at the root: under "/" a folder named docs
                            // becomes "/docs", under "/a" it becomes "/a/docs".
                            var folder = (path.Length > 1) ? path + "/" + item.Name : "/" + item.Name;
                            yield return new CloudItemInfo(item.Name, path, item.ModifyDate);
                            if (recursive)
                                foreach (var item2 in ListFolder(folder))
                                    yield return item2;
                            break;
                    }

                    currentDate = item.ModifyDate;
                }

                coll = Client.Listing(path, currentDate);
            }
        }


        #region ICloudContext members

        /// <summary>
        /// Refuses to overwrite: an existing remote file with the same name raises CloudException
        /// before any data is sent.
        /// </summary>
        public void UploadSingleFile(string fileName, string remotePath, ICloudProgressCalculator progress)
        {
            var meta = new FileInfo(fileName);
            var fileSize = meta.Length;

            if (BreakVar)
                throw new AbortCloudException();

            var pathname = JoinPath(remotePath, meta.Name);

            if (FileExists(pathname))
                throw new CloudException(string.Format(Resources.File_already_exists, pathname));

            Logger.Info(string.Format(Resources.Started_upload_file___0_, pathname));

            // Only the resumable path reports progress to the calculator; small files go up in one
            // request.
            var fileItem = fileSize < CloudConsts.BufferSize
                ? SimpleUpload(fileName, pathname, fileSize)
                : ResumableUpload(fileName, pathname, fileSize, progress);

            if (fileItem == null)
                throw new CloudException(Resources.uploaded_item_is_null);

            Logger.Info(Resources.GoogleDriveCloud_UploadSingleFile_Checking_MD5);
            var localMd5 = CloudFunx.GetFileMd5(fileName);
            // Drive gives the MD5 as hex, so it is turned into bytes and then Base64 to match the
            // form of the local checksum before the string comparison.
            var cloudMd5 = Convert.ToBase64String(CloudFunx.HexStringToByteArray(fileItem.Md5));

            if (cloudMd5 != localMd5)
            {
                Logger.Info(string.Format(Resources.UploadSingleFile_Local_size__cloud_size_, fileSize, fileItem.Size));
                throw new CloudException(string.Format(Resources.Different_MD5_checksum__Local___0___Cloud___1_, localMd5,
                    cloudMd5));
            }
            Logger.Info(Resources.Uploading_File_upload_successfully);
        }

        /// <summary>
        /// Downloads into localPath under the remote name and fails if that local file already
        /// exists. The item lookup and the byte transfer are two separately retried steps.
        /// </summary>
        public void DownloadSingleFile(CloudItemInfo fileInfo, string localPath, ICloudProgressCalculator progress)
        {
            var bufferSize = CloudConsts.BufferSize;
            long downloadedbytes = 0;

            var id = string.Empty;

            GoogleDriveCloudItem itemForDownload = null;

            var localFullFileName = Path.Combine(localPath, fileInfo.Name);

            if (File.Exists(localFullFileName))
                throw new FileAlreadyExistsCloudException(localFullFileName);

            Logger.Info(string.Format(Resources.DownloadFile_Start_downloading_file,
                fileInfo.Path + "/" + fileInfo.Name));

            //support empty files
            if (fileInfo.FileSize == 0)
            {
                // A zero-byte file is created directly, with no metadata lookup and no MD5 check.
                File.Create(localFullFileName).Close();
                Logger.Info(Resources.DownloadFile_Downloading_finished_successfully);
                return;
            }

            CloudSessionHelper.DoInAttempt(() =>
            {
                try
                {
                    itemForDownload = Client.GetCloudItem(fileInfo.Path, fileInfo.Name, false);
                    id = itemForDownload.Id;

                    if (BreakVar)
                        throw new AbortCloudException();
                }
                catch (GoogleCloudServiceException e)
                {
                    if (e.Code == 403)
                        throw new AccessDeniedCloudException(e.Message);
                    throw;
                }
            }, Logger, () => BreakVar, _attemptsShortList, OnConnectionAttempt);
            Logger.Info(Resources.Download_session_created_);

            // downloadedbytes survives a repeated run, so both the requested range and the write
            // position carry on from the last byte written.
            CloudSessionHelper.DoInAttempt(() =>
            {
                try
                {
                    using (var fileStream = File.OpenWrite(localFullFileName))
                    {
                        while (downloadedbytes < fileInfo.FileSize)
                        {
                            if (fileInfo.FileSize - downloadedbytes < bufferSize)
                                bufferSize = (int) (fileInfo.FileSize - downloadedbytes);
                            var buffer = new byte[bufferSize];

                            // The requested range ends at downloadedbytes + bufferSize; the inner
                            // loop stops once the file size is reached, so the outer loop only
                            // asks for the next range after this stream is drained or ends.
                            using (var part = Client.DownloadFilePart(id, downloadedbytes,
                                       downloadedbytes + bufferSize))
                            {
                                var tempWrite = 0;
                                while (part.CanRead && downloadedbytes < fileInfo.FileSize)
                                {
                                    if (BreakVar)
                                        throw new AbortCloudException();

                                    var readed = part.Read(buffer, 0, bufferSize);

                                    if (readed == 0)
                                        break;

                                    fileStream.Position = downloadedbytes;
                                    fileStream.Write(buffer, 0, readed);

                                    downloadedbytes += readed;
                                    tempWrite += readed;

                                    // Progress is reported after every read, a whole buffer
                                    // included.
                                    if (tempWrite <= bufferSize)
                                    {
                                        progress.ReduceFile(tempWrite);
                                        tempWrite = 0;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (GoogleCloudServiceException e)
                {
                    if (e.Code == 403)
                        throw new AccessDeniedCloudException(e.Message);
                    throw;
                }
            }, Logger, () => BreakVar, _attemptsLongList, OnConnectionAttempt);

            Logger.Info(Resources.GoogleDriveCloud_UploadSingleFile_Checking_MD5);
            var localMd5 = CloudFunx.GetFileMd5(localFullFileName);
            var cloudMd5 = Convert.ToBase64String(CloudFunx.HexStringToByteArray(itemForDownload.Md5));

            if (cloudMd5 != localMd5)
            {
                Logger.Info(string.Format(Resources.UploadSingleFile_Local_size__cloud_size_,
                    CloudFunx.GetFileSize(localFullFileName), itemForDownload.Size));
                throw new CloudException(string.Format(Resources.Different_MD5_checksum__Local___0___Cloud___1_,
                    localMd5, cloudMd5));
            }

            Logger.Info(Resources.DownloadFile_Downloading_finished_successfully);
        }


        /// <summary>
        /// Returns exactly length bytes starting at offset, or throws CloudException if fewer
        /// arrive. The id lookup and the byte read are separately retried.
        /// </summary>
        public override byte[] ReadBytesFromFile(string remoteFileName, long offset, int length)
        {
            GoogleDriveCloudItem itemForDownload;

            var id = string.Empty;

            CloudSessionHelper.DoInAttempt(() =>
            {
                try
                {
                    CloudFunx.Split(remoteFileName, out var path, out var name);
                    itemForDownload = Client.GetCloudItem(path, name, false);
                    id = itemForDownload.Id;

                    if (BreakVar)
                        throw new AbortCloudException();
                }
                catch (GoogleCloudServiceException e)
                {
                    if (e.Code == 403)
                        throw new AccessDeniedCloudException(e.Message);
                    throw;
                }
            }, Logger, () => BreakVar, _attemptsShortList, OnConnectionAttempt);

            // Kept outside the retried lambda, so a repeated run requests only the missing tail
            // and fills the buffer from where it stopped.
            var totalReadedbytes = 0;
            var buffer = new byte[length];
            CloudSessionHelper.DoInAttempt(() =>
            {
                try
                {
                    // in bytes, inclusive
                    using (var part = Client.DownloadFilePart(id, offset + totalReadedbytes,
                               offset + length - 1))
                    {
                        while (part.CanRead && totalReadedbytes < length)
                        {
                            if (BreakVar)
                                throw new AbortCloudException();

                            var readed = part.Read(buffer, totalReadedbytes, length - totalReadedbytes);
                            if (readed == 0)
                                break;
                            totalReadedbytes += readed;
                        }
                    }
                }
                catch (GoogleCloudServiceException e)
                {
                    if (e.Code == 403)
                        throw new AccessDeniedCloudException(e.Message);
                    throw;
                }
            }, Logger, () => BreakVar, _attemptsLongList, OnConnectionAttempt);


            if (totalReadedbytes != length)
                throw new CloudException(string.Format(Resources.Read__0__bytes_instead__1_, totalReadedbytes, length));
            return buffer;
        }

        public void BeforeExecution(CloudOperations operation)
        {
            StartRefreshTimer();
        }

        public void AfterExecution(CloudOperations operation)
        {
            StopRefreshTimer();
        }

        /// <summary>
        /// Checks write, read and delete rights by uploading a temporary file through TestUpload,
        /// downloading it through TestDownload, and deleting it remotely, recording Allow or Deny
        /// for each right in the result.
        /// </summary>
        public CloudTestResult Test()
        {
            var tempFile = CloudFunx.CreateTestFileInTmp(Logger);
            var fileName = Path.GetFileName(tempFile);
            var info = new CloudTestResult();

            try
            {
                try
                {
                    TestUpload?.Invoke(new CloudTestEventArgs(tempFile, null));
                    info.ChangeRightStatus(FileSystemRights.Write, AccessControlType.Allow);
                }
                catch (AccessDeniedCloudException)
                {
                    info.ChangeRightStatus(FileSystemRights.Write, AccessControlType.Deny);
                    throw;
                }

                try
                {
                    try
                    {
                        CloudFunx.Split(tempFile, out var path, out var file);
                        // The local copy is removed first so that the download handler can
                        // recreate it at the same path without hitting the existing-file check.
                        File.Delete(tempFile);
                        TestDownload?.Invoke(new CloudTestEventArgs(fileName, path));
                        info.ChangeRightStatus(FileSystemRights.Read, AccessControlType.Allow);
                    }
                    catch (AccessDeniedCloudException)
                    {
                        info.ChangeRightStatus(FileSystemRights.Read, AccessControlType.Deny);
                        throw;
                    }
                }
                finally
                {
                    // The remote delete runs even when the download fails, so the test file does
                    // not stay in the cloud.
                    try
                    {
                        Delete(new[] {fileName});
                        info.ChangeRightStatus(FileSystemRights.Delete, AccessControlType.Allow);
                    }
                    catch (AccessDeniedCloudException)
                    {
                        info.ChangeRightStatus(FileSystemRights.Delete, AccessControlType.Deny);
                        throw;
                    }
                }
            }
            catch (AccessDeniedCloudException e)
            {
                info.Error = "Error: " + e.Message;
            }
            catch (Exception e)
            {
                info.Error = "Error: " + e.Message;
                return info;
            }
            finally
            {
                CloudFunx.DeleteTestTmpFile(Logger, tempFile);
            }

            info.Success = true;
            return info;
        }

        /// <summary>
        /// Lists one folder, or the whole tree when recursive is set, paging by modification time.
        /// Each page holds items older than the last item of the previous one, and an empty page
        /// ends the loop.
        /// </summary>
        public List<CloudItemInfo> List(string? remotePath = null, bool recursive = false)
        {
            var result = new List<CloudItemInfo>();
            // The default DateTime tells the request factory to leave out the date filter, so the
            // first page starts from the newest item.
            var currentDate = new DateTime();
            var path = EnsurePath(remotePath);
            CloudSessionHelper.DoInAttempt(() =>
            {
                try
                {
                    var coll = Client.Listing(path, currentDate);
                    while (coll.Count > 0)
                    {
                        foreach (var item in coll)
                        {
                            switch (item.Type)
                            {
                                case Enums.GoogleItemType.File:
                                    result.Add(new CloudItemInfo(item.Name, path, item.Size, item.ModifyDate));
                                    break;
                                case Enums.GoogleItemType.Folder:
                                    var folder = (path.Length > 1) ? path + "/" + item.Name : "/" + item.Name;
                                    if (recursive)
                                    {
                                        // ListFolder is lazy; its subfolder requests run during
                                        // AddRange, after the folder's own entry is added, so
                                        // subfolder contents follow their folder in the result.
                                        var folderFiles = ListFolder(folder);
                                        result.Add(new CloudItemInfo(item.Name, path, item.ModifyDate));
                                        result.AddRange(folderFiles);
                                    }
                                    else
                                        result.Add(new CloudItemInfo(item.Name, path, item.ModifyDate));
                                    break;
                            }

                            currentDate = item.ModifyDate;
                        }

                        coll = Client.Listing(path, currentDate);
                    }

                    Logger.Info(string.Format(Resources.files_found_in_the_cloud, result.Count));
                }
                catch (GoogleCloudServiceException e)
                {
                    if (e.Code == 403)
                        throw new AccessDeniedCloudException(e.Message);
                    throw;
                }
            }, Logger, () => BreakVar, _attemptsShortList, OnConnectionAttempt);
            return result;
        }


        /// <summary>
        /// Null input does nothing. Each name is completed and split into folder and name, and
        /// every item found under that name is deleted, since Drive allows several files with one
        /// name.
        /// </summary>
        public void Delete(IEnumerable<string>? files)
        {
            if (files == null)
                return;
            var completedir = files.Select(CompleteName).ToList();
            Logger.Info(completedir.Count == 1
                ? string.Format(Resources.Delete_file, completedir.First())
                : string.Format(Resources.DeleteFiles, string.Join(",", completedir.ToArray())));

            foreach (var file in completedir)
            {
                SplitPath(file, out var path, out var fileid);
                CloudSessionHelper.DoInAttempt(() =>
                {
                    try
                    {
                        foreach (var item in Client.GetCloudItems(path, fileid, false))
                            Client.Delete(item.Id);
                    }
                    catch (TELLERA.OAuthorization.Classes.HttpException e)
                    {
                        // An item that is already gone counts as deleted, so the remaining deletes
                        // go on.
                        if (e.Code != System.Net.HttpStatusCode.NotFound)
                            throw;
                    }
                    catch (GoogleCloudServiceException e)
                    {
                        if (e.Code == 403)
                            throw new AccessDeniedCloudException(e.Message);
                        throw;
                    }
                }, Logger, () => BreakVar, _attemptsShortList, OnConnectionAttempt);
            }
        }
#endregion
    }
}
