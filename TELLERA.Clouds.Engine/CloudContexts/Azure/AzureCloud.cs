/*
 * Implements file storage on Azure Blob Storage for the cloud engine. It uploads files in blocks,
 * downloads whole files, reads byte ranges, lists blobs as directories and files, deletes one or
 * many blobs, lists the account's containers and runs a write/read/delete rights test. Each
 * network step goes through CloudSessionHelper.DoInAttempt with the shared BreakVar abort check,
 * an attempt schedule and OnConnectionAttempt, so the action can run more than once. For this
 * reason, progress such as bytes read, bytes downloaded or files still to delete is kept in
 * variables outside the lambda. Storage errors with HTTP status 403 are mapped to
 * AccessDeniedCloudException throughout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.AccessControl;
using System.Text;
using TELLERA.Clouds.Engine.CloudContexts.Common.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudProvider.Enums;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Helpers;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Security.Cryptography;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using Microsoft.WindowsAzure.Storage.Shared.Protocol;
using TELLERA.Memory.Stream.Classes;

namespace TELLERA.Clouds.Engine.CloudContexts.Azure
{
    /// <summary>
    /// Blob-backed cloud context that exposes container listing, file transfer, listing and
    /// deletion through IContainerableCloudContext. The blob references, Timeout,
    /// BlobRequestOptions, OperationContext and BreakVar it uses come from AzureBaseCloud.
    /// </summary>
    public class AzureCloud : AzureBaseCloud, IContainerableCloudContext
    {
        /// <summary>
        /// Name of the throwaway container that CheckConnection creates and then deletes to prove
        /// the credentials can write before containers are listed.
        /// </summary>
        private const string TmpContainer = "emssqlbackuptmp";
        /// <summary>
        /// Shorter attempt schedule, passed to DoInAttempt for single requests such as deletes,
        /// reads, listing and the first blob reference lookup.
        /// </summary>
        private readonly int[] _attemptsShortList = CloudConsts.AttemptsShortList;
        /// <summary>
        /// Longer attempt schedule, used for the steps that are costly to lose: each uploaded
        /// block, the block list commit and container listing.
        /// </summary>
        private readonly int[] _attemptsLongList = CloudConsts.Attempts;

        public AzureCloud(AzureCloudConfig config, ICloudLogger logger) : base(config, logger)
        {
        }
        /// <summary>
        /// Deletes one blob by name. It throws CloudException when the service reports that nothing
        /// was deleted, which includes the case where the blob does not exist.
        /// </summary>
        private void DeleteFile(string fileName)
        {
            // Set inside the attempt lambda and read after DoInAttempt returns, so the result of
            // the last successful attempt decides whether the delete failed.
            var deleteFile = false;
            Logger.Info(String.Format(Resources.Delete_file, fileName));
            CloudSessionHelper.DoInAttempt(() =>
                                                {
                                                    try
                                                    {
                                                        CloudBlockBlob blob = InitBlobReference(fileName);
                                                        // This per-request LinearRetry waits 1 second and
                                                        // tries up to 3 more times. It runs inside each
                                                        // outer DoInAttempt attempt, so one delete can make
                                                        // several requests per outer attempt.
                                                        BlobRequestOptions options = new BlobRequestOptions
                                                        {
                                                            MaximumExecutionTime = Timeout,
                                                            RetryPolicy = new LinearRetry(TimeSpan.FromMilliseconds(1000), 3),
                                                        };
                                                        // DeleteIfExists returns false when there was no
                                                        // blob to delete. A missing file is therefore
                                                        // reported as a failure below and not ignored.
                                                        deleteFile = blob.DeleteIfExists(DeleteSnapshotsOption.None, null, options, OperationContext);
                                                    }
                                                    catch (StorageException ex)
                                                    {
                                                        // A 403 response means the credentials lack delete
                                                        // rights. It becomes AccessDeniedCloudException so
                                                        // that Test can mark the Delete right as denied.
                                                        if (ex.RequestInformation.HttpStatusCode == 403)
                                                        {
                                                            throw new AccessDeniedCloudException(ex);
                                                        }
                                                        throw;
                                                    }
                                                }, 
                                                Logger,
                                                () => BreakVar,
                                                _attemptsShortList,
                                                OnConnectionAttempt);
            if (!deleteFile)
            {
                throw new CloudException(string.Format(Resources.Cannot_delete_file_from_the_server,
                                                       fileName));
            }
        }

        /// <summary>
        /// Returns false only when the account key is set but is not valid Base64. Emulator mode
        /// and an empty or null key both pass, so an empty key is not rejected here.
        /// </summary>
        private bool ValidateAccountKey()
        {
            if (Config.Emulator)
            {
                return true;
            }
            try
            {
                if (string.IsNullOrEmpty(Config.AccountKey))
                {
                    return true;
                }
                // Convert.FromBase64String throws FormatException for text that is not Base64; for
                // example, a key of length 3 is rejected because Base64 length must be a multiple
                // of 4. A key that decodes to zero bytes also fails.
                byte[] keyAsBytes = Convert.FromBase64String(Config.AccountKey);
                return keyAsBytes.Length != 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }
        /// <summary>
        /// Proves the client can reach the account and has write rights by creating and then
        /// deleting the TmpContainer container. NoRetry makes each request fail at once so that the
        /// outer DoInAttempt decides about retries.
        /// </summary>
        private void CheckConnection(CloudBlobClient cloudBlobClient)
        {
            CloudBlobContainer blobContainer = cloudBlobClient.GetContainerReference(TmpContainer);
            BlobRequestOptions options = new BlobRequestOptions { RetryPolicy = new NoRetry(), MaximumExecutionTime = Timeout };
            // CreateIfNotExists tolerates a leftover container from an earlier run. The Delete
            // call then removes it either way.
            blobContainer.CreateIfNotExists(options, OperationContext);
            blobContainer.Delete(accessCondition: null, options: options, operationContext: OperationContext);
        }
        /// <summary>
        /// Deletes several blobs and tracks which ones are still undeleted across attempts. It
        /// throws CloudException naming every blob that DeleteIfExists did not remove, for example
        /// the names of blobs that were already missing.
        /// </summary>
        private void DeleteFiles(List<string> files)
        {
            // Working list of names still to delete. Entries are removed as deletes succeed, so a
            // repeated attempt only touches the blobs that are left.
            List<string> filesForDelete = new List<string>();
            filesForDelete.AddRange(files);

            // The leading AppendLine puts the file list on its own lines below the log message
            // text.
            StringBuilder stringBuilder = new StringBuilder().AppendLine();
            foreach (string blockBlob in files)
            {
                stringBuilder.AppendLine(blockBlob);
            }
            Logger.Info(string.Format(Resources.DeleteFiles, stringBuilder));

            CloudSessionHelper.DoInAttempt(() =>
            {
                // Each attempt loops over a copy, because filesForDelete is changed inside the
                // loop and a List cannot be modified while a foreach is iterating over it.
                List<string> innerFilesForDelete = new List<string>();
                innerFilesForDelete.AddRange(filesForDelete);
                foreach (string file in innerFilesForDelete)
                {
                    try
                    {
                        if (InitBlobReference(file).DeleteIfExists(DeleteSnapshotsOption.None, null, new BlobRequestOptions { MaximumExecutionTime = Timeout,
                            RetryPolicy = new LinearRetry(TimeSpan.FromMilliseconds(1000), 3) }, OperationContext))
                        {
                            // Only blobs that were actually deleted leave the list. A blob that
                            // did not exist stays in it and is reported in the exception below.
                            filesForDelete.Remove(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure is logged with the file name and rethrown, so the whole
                        // attempt fails and DoInAttempt may run it again for the remaining files.
                        Logger.Error(string.Format(Resources.Cannot_delete_file_from_the_server, file));
                        throw;
                    }
                }
            },
            Logger,
            () => BreakVar,
            _attemptsShortList,
            OnConnectionAttempt);

            // With an empty input nothing is deleted and no exception is thrown. Otherwise each
            // name left in the list is joined with commas into the error message.
            if (filesForDelete.Count > 0)
            {
                throw new CloudException(string.Format(Resources.Cannot_delete_files_from_the_server,
                                                       string.Join(",", filesForDelete)));
            }
        }
        /// <summary>
        /// Lazily lists one level of the container under prefix, using a hierarchical (not flat)
        /// listing, so virtual folders come back as CloudBlobDirectory items. Folders are returned
        /// as name and path entries. When recursive is true, each folder's contents follow directly
        /// after the folder entry, in depth-first order.
        /// </summary>
        private IEnumerable<CloudItemInfo> ListDirectory(CloudBlobContainer container, string prefix, bool recursive)
        {
            // Because this is an iterator, the listing requests run only while the caller
            // enumerates. In List that happens inside AddRange within the attempt, so listing
            // errors reach that method's StorageException handler.
            foreach (IListBlobItem item in container.ListBlobs(prefix, useFlatBlobListing: false, blobListingDetails: BlobListingDetails.None, options: null, operationContext: OperationContext))
            {
                CloudBlobDirectory dir = item as CloudBlobDirectory;
                if (dir != null)
                {
                    // Directory items with an empty prefix are skipped, so no entry with a blank
                    // name is produced.
                    if (string.IsNullOrEmpty(dir.Prefix))
                    {
                        continue;
                    }
                    string outPath;
                    string name;
                    // The trailing '/' is trimmed before splitting, so a prefix such as
                    // "backups/daily/" splits into the parent path and the folder name and not
                    // into an empty name.
                    CloudFunx.Split(dir.Prefix.TrimEnd('/'), out outPath, out name);
                    yield return new CloudItemInfo(name, outPath);
                    if (recursive)
                    {
                        // Recursion passes the directory's full prefix, which keeps the trailing
                        // '/', so only blobs inside that folder are returned at the next level.
                        foreach (CloudItemInfo child in ListDirectory(container, dir.Prefix, recursive))
                        {
                            yield return child;
                        }
                    }
                }
                else
                {
                    // Only block blobs become file entries. Any other listed item, such as a page
                    // or append blob, is skipped without notice.
                    CloudBlockBlob blob = item as CloudBlockBlob;
                    if (blob != null && !string.IsNullOrEmpty(blob.Name))
                    {
                        string outPath;
                        string name;
                        CloudFunx.Split(blob.Name, out outPath, out name);
                        // FetchAttributes makes one extra request per blob so that the size and
                        // modification time are filled in. Large listings therefore cost one round
                        // trip per file.
                        blob.FetchAttributes(operationContext: OperationContext);
                        long fileSize = blob.Properties.Length;
                        // DateTime.MinValue marks an unknown modification time when the service
                        // returns none. A warning is logged in that case.
                        DateTime modified = DateTime.MinValue;
                        if (blob.Properties.LastModified.HasValue)
                        {
                            modified = blob.Properties.LastModified.Value.UtcDateTime;
                        }
                        else
                        {
                            Logger.Warning(String.Format("Last modified date for file '{0}' is not specified", blob.Name));
                        }
                        yield return new CloudItemInfo(name, outPath, fileSize, modified);
                    }
                }
            }
        }
        /// <summary>
        /// Reads exactly length bytes starting at offset from the named blob, or throws
        /// CloudException when fewer bytes are available. Each attempt reopens the blob and
        /// continues after the bytes already read.
        /// </summary>
        public override byte[] ReadBytesFromFile(string remoteFileName, long offset, int length)
        {
            // length sets both the buffer size and the required count. A length of 0 returns an
            // empty array after opening the blob once.
            byte[] buffer = new byte[length];
            int totalReadedbytes = 0;
            CloudSessionHelper.DoInAttempt(() =>
                                                {
                                                    try
                                                    {
                                                        using (var str = InitBlobReference(remoteFileName).OpenRead(
                                                                                                                    accessCondition: null,
                                                                                                                    options: BlobRequestOptions,
                                                                                                                    operationContext: OperationContext))
                                                        {
                                                            // Resuming at offset plus the bytes already read
                                                            // lets a repeated attempt continue where the last
                                                            // one stopped. For example, with offset 100 and
                                                            // length 50, if 20 bytes were read before a failure,
                                                            // the next attempt starts at 120 and fills
                                                            // buffer[20..49].
                                                            str.Position = offset + totalReadedbytes;
                                                            while (str.CanRead && totalReadedbytes < length)
                                                            {
                                                                // BreakVar is checked before each read so that a
                                                                // user abort stops a long read between chunks.
                                                                // AbortCloudException is rethrown unchanged below.
                                                                if (BreakVar)
                                                                {
                                                                    throw new AbortCloudException();
                                                                }
                                                                int readed = str.Read(buffer, totalReadedbytes,
                                                                                      length - totalReadedbytes);
                                                                // The blob may end before the range does; the
                                                                // short read is reported below.
                                                                if (readed == 0)
                                                                {
                                                                    break;
                                                                }
                                                                totalReadedbytes += readed;
                                                            }
                                                        }
                                                    }
                                                    catch (StorageException ex)
                                                    {
                                                        if (ex.RequestInformation.HttpStatusCode == 403)
                                                        {
                                                            throw new AccessDeniedCloudException(ex);
                                                        }
                                                        throw;
                                                    }
                                                    catch (AbortCloudException)
                                                    {
                                                        throw;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Non-storage failures are converted by
                                                        // ExceptionToCloudException so that callers see the
                                                        // engine's own exception types.
                                                        throw CloudSessionHelper.ExceptionToCloudException(ex);
                                                    }
                                                }, 
                                                    Logger,
                                                    () => BreakVar,
                                                    _attemptsShortList,
                                                    OnConnectionAttempt);
            // A blob that ends before offset plus length leaves totalReadedbytes short. The caller
            // gets an exception and not a partly filled buffer.
            if (totalReadedbytes != length)
            {
                throw new CloudException(string.Format(Resources.Read__0__bytes_instead__1_, totalReadedbytes, length));
            }
            return buffer;
        }
        /// <summary>
        /// Hook called before an operation. This provider needs no setup, so the body is empty.
        /// </summary>
        public void BeforeExecution(CloudOperations operation)
        {
           
        }

        /// <summary>
        /// Matching hook called after an operation, also with no work for this provider.
        /// </summary>
        public void AfterExecution(CloudOperations operation)
        {
            
        }
        /// <summary>
        /// Downloads one blob into localPath under its own name, reporting progress per read. It
        /// then verifies the result against the blob's stored MD5 or, when there is none, against
        /// the expected size from fileInfo.
        /// </summary>
        public void DownloadSingleFile(CloudItemInfo fileInfo, string localPath, ICloudProgressCalculator progress)
        {
            string blobMd5 = string.Empty;
            long blobFileLength = fileInfo.FileSize;
            int buffSize = CloudConsts.BufferSize;
            long downloadedbytes = 0;
            var localFullFileName = Path.Combine(localPath, fileInfo.Name);
            // The existing-file check runs once, before the attempt loop. A repeated attempt
            // therefore reopens the partly written file and continues at downloadedbytes instead
            // of failing here.
            if (File.Exists(localFullFileName))
            {
                throw new FileAlreadyExistsCloudException(localFullFileName);
            }
            // A blob at the container root has an empty Path and is addressed by Name alone.
            // Otherwise CloudFunx.Join combines the path and the name with '/'.
            string remoteFileName = string.IsNullOrEmpty(fileInfo.Path) ?
                                             fileInfo.Name :
                                             CloudFunx.Join(fileInfo.Path, fileInfo.Name, "/");
            Logger.Info(string.Format(Resources.DownloadFile_Start_downloading_file, remoteFileName));
            CloudSessionHelper.DoInAttempt(() =>
                                                {
                                                    try
                                                    {
                                                        CloudBlockBlob blob = InitBlobReference(remoteFileName);
                                                        // FetchAttributes loads the ContentMD5 stored with
                                                        // the blob, which drives the check after the
                                                        // download.
                                                        blob.FetchAttributes(operationContext: OperationContext);
                                                        blobMd5 = blob.Properties.ContentMD5;
                                                        // OpenWrite does not truncate the file. The writes
                                                        // below set file.Position explicitly, so a resumed
                                                        // attempt overwrites the file from downloadedbytes
                                                        // onward.
                                                        using (var file = File.OpenWrite(localFullFileName))
                                                        {
                                                            using (var str = blob.OpenRead(
                                                                                            accessCondition: null,
                                                                                            options: BlobRequestOptions,
                                                                                            operationContext: OperationContext))
                                                            {
                                                                // The loop ends on the size passed in
                                                                // fileInfo.FileSize, not on the blob's current
                                                                // length, so that value must match the blob.
                                                                while (downloadedbytes < blobFileLength)
                                                                {
                                                                    str.Position = downloadedbytes;
                                                                    if (BreakVar)
                                                                    {
                                                                        throw new AbortCloudException();
                                                                    }
                                                                    // The last chunk is cut to the bytes that remain.
                                                                    // For example, with a buffer of 4 and a length of
                                                                    // 10, the chunks are 4, 4 and 2.
                                                                    if (downloadedbytes + buffSize > blobFileLength)
                                                                    {
                                                                        buffSize = (int)(blobFileLength - downloadedbytes);
                                                                    }
                                                                    var buffer = new byte[buffSize];
                                                                    int totalreadedcount = 0;
                                                                    while (str.CanRead && totalreadedcount < buffSize)
                                                                    {
                                                                        int readedcount = str.Read(buffer, 0, buffSize);
                                                                        file.Position = downloadedbytes;
                                                                        file.Write(buffer, 0, readedcount);
                                                                        downloadedbytes += readedcount;
                                                                        totalreadedcount += readedcount;
                                                                        // Progress is reduced by each read count, so a
                                                                        // repeated attempt can report bytes that an earlier
                                                                        // attempt already reported.
                                                                        progress.ReduceFile(readedcount);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch (StorageException ex)
                                                    {
                                                        if (ex.RequestInformation.HttpStatusCode == 403)
                                                        {
                                                            throw new AccessDeniedCloudException(ex);
                                                        }
                                                        throw;
                                                    }
                                                    catch (AbortCloudException)
                                                    {
                                                        throw;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        throw CloudSessionHelper.ExceptionToCloudException(ex);
                                                    }
                                                }, Logger,
                                                    () => BreakVar,
                                                    _attemptsShortList,
                                                    OnConnectionAttempt);
            // A blob uploaded by UploadSingleFile carries the MD5 set at commit. It is compared
            // with the hash of the local file; if the service returned no MD5, only the file size
            // is compared.
            if (blobMd5 != null)
            {
                Logger.Info("Checking MD5");
                string md5 = blobMd5;
                string fileMd5 = CloudFunx.GetFileMd5(localFullFileName);
                if (md5 != fileMd5)
                {
                    throw new CloudException("Different MD5 Checksum");
                }
            }
            else
            {
                if (CloudFunx.GetFileSize(localFullFileName) != blobFileLength)
                {
                    throw new CloudException(string.Format(Resources.DoUpload_Remote_file___0___size__is_not_equal_to_local_, remoteFileName));
                }
            }
            Logger.Info(Resources.DownloadFile_Downloading_finished_successfully);
        }
        /// <summary>
        /// Uploads a local file as a block blob named after the file, under remotePath. Each
        /// buffer-sized chunk is sent as its own block with its own attempts. The ordered block ids
        /// are then committed and the file's MD5 is stored as a blob property.
        /// </summary>
        public void UploadSingleFile(string filename, string remotePath, ICloudProgressCalculator progress)
        {
            var blobFileInfo = new FileInfo(filename);
            string remoteFileName = string.IsNullOrEmpty(remotePath) ?
                                            blobFileInfo.Name :
                                            CloudFunx.Join(remotePath, blobFileInfo.Name, "/");
            var blobFileLength = blobFileInfo.Length;
            bool needReconnect = false;
            CloudBlockBlob blob = null;
            string md5 = string.Empty;
            int buffSize = CloudConsts.BufferSize;
            // 200 * 1024^3 is 214,748,364,800 bytes. Larger files are rejected before any request
            // is made.
            if (blobFileLength > 200*Math.Pow(1024, 3))
            {
                throw new CloudException("The maximum size for a file is 200 GB");
            }
            if (BreakVar)
            {
                throw new AbortCloudException();
            }
            // The first blob reference is obtained with the short attempt schedule. Later attempts
            // get a new reference only when needReconnect was set by a failure.
            CloudSessionHelper.DoInAttempt(() =>
                                                {
                                                    blob = InitBlobReference(remoteFileName);
                                                }, Logger,
                                                () => BreakVar,
                                                _attemptsShortList,
                                                OnConnectionAttempt);
            Logger.Info(string.Format("Started upload file: {0}", remoteFileName));
            using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                long position = 0;
                var blockList = new List<string>();
                // position is the offset of the next block. The file is opened with
                // FileShare.ReadWrite, so other processes may keep writing it during the upload.
                while (position < fileStream.Length)
                {
                    // Shrinks the last block to the remaining bytes. For example, with a buffer of
                    // 4 and a 10-byte file, the blocks are 4, 4 and 2 bytes.
                    if (fileStream.Position + buffSize > fileStream.Length)
                    {
                        buffSize = (int)(fileStream.Length - fileStream.Position);
                    }
                    var byteBuffer = new byte[buffSize];
                    fileStream.Position = position;
                    fileStream.Read(byteBuffer, 0, buffSize);
                    // A Guid string is always 36 characters, so every block id is the same
                    // 48-character Base64 string length, as the service requires for the blocks of
                    // one blob. The id is made outside the attempt, so a retried block reuses its
                    // id.
                    var blockId = Convert.ToBase64String(Encoding.UTF8.GetBytes(Guid.NewGuid().ToString()));
                    CloudSessionHelper.DoInAttempt(() =>
                                                        {
                                                            try
                                                            {
                                                                if (BreakVar)
                                                                {
                                                                    throw new AbortCloudException();
                                                                }
                                                                if (needReconnect)
                                                                {
                                                                    blob = InitBlobReference(remoteFileName);
                                                                }
                                                                // Two streams are opened over the same bytes because
                                                                // computing the hash reads its stream to the end.
                                                                // The second stream is still at position 0 when it
                                                                // is sent as the block body.
                                                                using (var fileBytes = MemoryStreamProvider.GetStream(byteBuffer))
                                                                {
                                                                    using (var fileMd5Stream = MemoryStreamProvider.GetStream(byteBuffer))
                                                                    {
                                                                        // The block's MD5 is sent with it so that the
                                                                        // service can check the block's content on arrival.
                                                                        blob.PutBlock(blockId, fileBytes, CloudFunx.GetMd5HashFromStream(fileMd5Stream), accessCondition: null, options: BlobRequestOptions, operationContext: OperationContext);
                                                                    }
                                                                }

                                                                // A successful PutBlock clears the reconnect flag,
                                                                // so the next block keeps using the current
                                                                // reference.
                                                                needReconnect = false;
                                                            }
                                                            catch (StorageException ex)
                                                            {
                                                                if (ex.RequestInformation.HttpStatusCode == 403)
                                                                {
                                                                    throw new AccessDeniedCloudException(ex);
                                                                }
                                                                throw;
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                if(ex is AbortCloudException)
                                                                    throw;
                                                                // Non-storage failures, apart from an abort, flag a
                                                                // fresh blob reference for the next attempt and are
                                                                // rethrown with a connection message.
                                                                // StorageException takes the branch above and keeps
                                                                // the old reference.
                                                                needReconnect = true;
                                                                throw new Exception("Cannot upload block data to the server, check your internet connection.");
                                                            }
                                                        }, Logger,
                                                        () => BreakVar,
                                                        _attemptsLongList,
                                                        OnConnectionAttempt);
                    // position moves forward only after the block was accepted, and each accepted
                    // block id is appended in file order for the commit.
                    position += byteBuffer.Length;
                    progress.ReduceFile(byteBuffer.Length);
                    blockList.Add(blockId);
                }

                // If the MD5 cannot be computed, a warning is logged and md5 keeps its
                // empty-string value, which is then written as the blob's ContentMD5.
                try
                {
                    Logger.Info("Calculating MD5");
                    md5 = CloudFunx.GetFileMd5(filename);
                }
                catch (Exception)
                {
                    Logger.Warning(string.Format("Cannot get cheksum for file {0}", filename));
                }
                // Nothing is visible as the blob's content until PutBlockList commits the uploaded
                // blocks in the order of blockList. SetProperties then stores the MD5 that
                // DownloadSingleFile checks later.
                CloudSessionHelper.DoInAttempt(() =>
                                                    {
                                                        try
                                                        {
                                                            if (needReconnect)
                                                            {
                                                                blob = InitBlobReference(remoteFileName);
                                                            }
                                                            blob.PutBlockList(blockList, accessCondition: null, options: null, operationContext: OperationContext);
                                                            Logger.Info("Block list was commited");
                                                            // The MD5 is set after the commit because
                                                            // PutBlockList creates the committed blob whose
                                                            // properties SetProperties then updates.
                                                            blob.Properties.ContentMD5 = md5;
                                                            blob.SetProperties(accessCondition: null, options: null, operationContext: OperationContext);
                                                            needReconnect = false;
                                                        }
                                                        catch (StorageException ex)
                                                        {
                                                            if (ex.RequestInformation.HttpStatusCode == 403)
                                                            {
                                                                throw new AccessDeniedCloudException(ex);
                                                            }
                                                            throw;
                                                        }
                                                        catch (Exception)
                                                        {
                                                            needReconnect = true;
                                                            throw new Exception("Cannot commit block list. If all tries are finished unsuccessfully, any uncommitted blocks will be garbage collected.");
                                                        }
                                                    }, Logger,
                                                        () => BreakVar,
                                                        _attemptsLongList,
                                                        OnConnectionAttempt);
            }
            Logger.Info(Resources.Uploading_File_upload_successfully);
        }

        /// <summary>
        /// Returns the names of all containers in the account after checking the key format and
        /// proving write access through CheckConnection. A new client is built on every attempt.
        /// </summary>
        public List<string> GetContainerList()
        {
            if (!ValidateAccountKey())
            {
                throw new CloudException(Resources.Account_key_is_not_valid);
            }
            List<string> containers = new List<string>();
            CloudSessionHelper.DoInAttempt(() =>
                                                {
                                                    CloudBlobClient blobClient = CreateAzureBlobClient(Config);
                                                    try
                                                    {
                                                        CheckConnection(blobClient);

                                                        var cbs = blobClient.ListContainers(options: BlobRequestOptions, operationContext: OperationContext);
                                                        containers = cbs.Select(item => item.Name).ToList();
                                                    }
                                                    catch (StorageException storageException)
                                                    {
                                                        // When the probe container creation reports
                                                        // ContainerAlreadyExists, the action returns before
                                                        // listing. DoInAttempt then completes with
                                                        // containers still empty.
                                                        if (storageException.RequestInformation?.ExtendedErrorInformation != null &&
                                                            storageException.RequestInformation.ExtendedErrorInformation.ErrorCode ==
                                                            StorageErrorCodeStrings.ContainerAlreadyExists)
                                                        {
                                                            return;
                                                        }
                                                        if (storageException.RequestInformation?.HttpStatusCode == 403)
                                                        {
                                                            throw new AccessDeniedCloudException(storageException);
                                                        }
                                                        throw;
                                                    }

                                                }, Logger,
                                                    () => BreakVar,
                                                    _attemptsLongList,
                                                    OnConnectionAttempt);
            // containers is reassigned inside the lambda, so the list from the last successful
            // attempt is returned.
            return containers;
        }

        /// <summary>
        /// Lists the configured container under remotePath, one level deep or fully when recursive
        /// is set. A null or empty path lists from the container root.
        /// </summary>
        public List<CloudItemInfo> List(string remotePath = null, bool recursive = false)
        {
            var plainBlobs = new List<CloudItemInfo>();
            CloudSessionHelper.DoInAttempt(() =>
                                                {
                                                    // Clearing at the start of each attempt stops
                                                    // entries from a failed partial enumeration from
                                                    // being duplicated when the action runs again.
                                                    plainBlobs.Clear();
                                                    // The trailing '/' limits matches to the folder
                                                    // itself, so "logs" lists "logs/..." and not a
                                                    // sibling folder such as "logs2/".
                                                    string path = string.IsNullOrEmpty(remotePath)
                                                        ? null
                                                        : (remotePath + "/");
                                                    try
                                                    {
                                                        CloudBlobClient blobClient = CreateAzureBlobClient(Config);
                                                        CloudBlobContainer container = GetContainer(blobClient, Config);
                                                        plainBlobs.AddRange(ListDirectory(container, path, recursive));
                                                    }
                                                    catch (StorageException ex)
                                                    {
                                                        if (ex.RequestInformation.HttpStatusCode == 403)
                                                        {
                                                            throw new AccessDeniedCloudException(ex);
                                                        }
                                                        throw;
                                                    }
                                                }, Logger,
                                                () => BreakVar,
                                                    _attemptsShortList,
                                                    OnConnectionAttempt);
            return plainBlobs;
        }
        /// <summary>
        /// TestUpload and TestDownload let the caller perform the real transfers during Test. With
        /// no subscriber, that step is skipped and its right is still marked as allowed.
        /// </summary>
        public event Action<CloudTestEventArgs> TestUpload;
        public event Action<CloudTestEventArgs> TestDownload;
        /// <summary>
        /// Checks write, read and delete rights by uploading a temporary file, downloading it back
        /// and deleting the remote copy. Each step records Allow or Deny for its FileSystemRights
        /// value in the result.
        /// </summary>
        public CloudTestResult Test()
        {
            if (!ValidateAccountKey())
            {
                throw new CloudException(Resources.Account_key_is_not_valid);
            }

            string testFile = CloudFunx.CreateTestFileInTmp(Logger);
            string remote = Path.GetFileName(testFile);
            CloudTestResult result = new CloudTestResult();
            try
            {
                try
                {
                    // The event receives the local test file path, and the remote name used later
                    // is that file's name alone.
                    TestUpload?.Invoke(new CloudTestEventArgs(testFile, null));
                    result.ChangeRightStatus(FileSystemRights.Write, AccessControlType.Allow);
                }
                catch (AccessDeniedCloudException)
                {
                    // An access-denied upload marks Write as denied and rethrows. The download
                    // step is skipped, and the finally block still tries to delete the remote
                    // file.
                    result.ChangeRightStatus(FileSystemRights.Write, AccessControlType.Deny);
                    throw;
                }
                try
                {
                    try
                    {
                        string path, name;
                        CloudFunx.Split(testFile, out path, out name);
                        // The local copy is deleted first so that downloading into the same
                        // directory does not find an existing file, which DownloadSingleFile would
                        // reject.
                        File.Delete(testFile);
                        TestDownload?.Invoke(new CloudTestEventArgs(remote, path));
                        result.ChangeRightStatus(FileSystemRights.Read, AccessControlType.Allow);
                    }
                    catch (AccessDeniedCloudException)
                    {
                        result.ChangeRightStatus(FileSystemRights.Read, AccessControlType.Deny);
                        throw;
                    }
                }
                finally
                {
                    // The remote delete always runs after the upload step, whether the download
                    // succeeded or not. It uses DeleteFile, which throws if the blob is missing.
                    try
                    {
                        DeleteFile(remote);
                        result.ChangeRightStatus(FileSystemRights.Delete, AccessControlType.Allow);
                    }
                    catch (AccessDeniedCloudException)
                    {
                        result.ChangeRightStatus(FileSystemRights.Delete, AccessControlType.Deny);
                        throw;
                    }
                }
            }
            catch (AccessDeniedCloudException ex)
            {
                result.Error = "Error: " + ex.Message;
            }
            catch (Exception ex)
            {
                // Any failure other than access denied returns at once with Error set, and Success
                // stays at its default.
                result.Error = "Error: " + ex.Message;
                return result;
            }
            finally
            {
                // The local temporary file is removed on every path, including early returns and
                // exceptions.
                CloudFunx.DeleteTestTmpFile(Logger, testFile);
            }
            result.Success = true;
            return result;
        }

        /// <summary>
        /// Deletes the given blob names. A null sequence does nothing, a single name uses
        /// DeleteFile and any other count, including zero, uses DeleteFiles.
        /// </summary>
        public void Delete(IEnumerable<string> files)
        {
            if (files == null)
            {
                return;
            }
            var filesToDelete = files.ToList();
            // A single name goes through DeleteFile, whose per-file exception message differs from
            // the list message DeleteFiles produces.
            if (filesToDelete.Count == 1)
            {
                DeleteFile(filesToDelete[0]);
                return;
            }
            DeleteFiles(filesToDelete);
        }
    }

    /// <summary>
    /// Settings bag for AzureCloud. ValidateAccountKey reads Emulator and AccountKey directly, and
    /// the whole object is passed to the base class and to CreateAzureBlobClient.
    /// </summary>
    public class AzureCloudConfig : ICloudConfig
    {
        public bool Https
        {
            get;
            set;
        }
        public string AccountName
        {
            get;
            set;
        }
        /// <summary>
        /// ValidateAccountKey expects this to be Base64 text when it is set.
        /// </summary>
        public string AccountKey
        {
            get;
            set;
        }
        public string Container
        {
            get;
            set;
        }
        public int Timeout
        {
            get;
            set;
        }
        public bool UseProxy
        {
            get;
            set;
        }
        public string ProxyServer
        {
            get;
            set;
        }
        public int ProxyPort
        {
            get;
            set;
        }
        public string ProxyUsername
        {
            get;
            set;
        }
        public string ProxyPassword
        {
            get;
            set;
        }
        /// <summary>
        /// When true, ValidateAccountKey accepts any account key without decoding it.
        /// </summary>
        public bool Emulator
        {
            get;
            set;
        }
    }
}
