/*
 * Wraps one cloud context and adds multi-step transfer logic on top of it. Downloads locate one
 * remote file by exact name, can extend it with related files, move clashing local copies aside
 * and delete partial results on failure. Uploads skip files whose size cannot be read and stop at
 * the first failed transfer. Each transfer is bracketed by the context's BeforeExecution and
 * AfterExecution and feeds a progress calculator built from the Progress event, so percentages
 * cover every file of the operation. The constructor also wires the context's test events back
 * into Upload and Download, and the remaining members pass straight through to the context.
 */
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.Core;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.CloudProvider.Enums;
using TELLERA.Clouds.Engine.CloudProvider.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TELLERA.Clouds.Engine.Properties;

// ReSharper disable once CheckNamespace
namespace TELLERA.Clouds.Engine.CloudProvider.Classes
{
    /// <summary>
    /// Every public member other than Download and Upload is a one-line delegation, so grouping,
    /// listing, deleting and reads behave exactly as the context does.
    /// </summary>
    public class CloudProvider : ICloudProvider
    {
        /// <summary>
        /// Protected so derived providers log through the same sink; the constructor throws
        /// ArgumentNullException when either the logger or the context is null.
        /// </summary>
        protected readonly ICloudLogger Logger;
        private readonly ICloudContext _cloudContext;

        /// <summary>
        /// Format strings that take the remote name or the list of clashing names; protected so an
        /// override of GetAdditionalFiles can raise the same messages.
        /// </summary>
        protected readonly string CannotFind = Resources.Cannot_find_the_file_in_the_cloud;
        protected readonly string UnexpectedNumber = Resources.Unexpected_number_of_files_with_the_same_file_name;

        public CloudProvider(ICloudContext cloudContext, ICloudLogger logger)
        {
            this.Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this._cloudContext = cloudContext ?? throw new ArgumentNullException(nameof(cloudContext));

            // Routes the context's test upload and test download through this provider's own
            // Upload and Download, so a test goes through the same registration, progress and
            // cleanup paths as a real transfer; the test download asks for the main file only.
            _cloudContext.TestUpload += args =>
            {
                Upload(new List<string>() {args.FileName}, args.Path);
            };

            _cloudContext.TestDownload += args => { Download(args.FileName, args.Path, false); };
        }

        /// <summary>
        /// Moves files that would be overwritten into a new folder based on directoryToMove (a
        /// numeric suffix is added when that name exists) and logs where they went; a failure is
        /// rethrown as a plain Exception that carries only the original message, not the original
        /// exception.
        /// </summary>
        private void MoveOldFilesToNewFolder(List<string> existingFiles, string directoryToMove)
        {
            try
            {
                string newDirName = CloudFunx.MoveFilesToNewFolder(directoryToMove, existingFiles);
                Logger.Info(
                    string.Format(Resources.The_files_are_moved_to_folder, string.Join(", ", existingFiles.ToArray()),
                        newDirName));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(Resources.Cannot_move_existing_files_to_folder, ex.Message));
            }
        }

        /// <summary>
        /// Extension point for downloads with dependent files: it receives the whole listing of the
        /// remote folder and the matched main file, and returns every item to download. The default
        /// ignores the listing and returns only the main file, so withDependentFiles changes
        /// nothing unless a subclass overrides this.
        /// </summary>
        protected virtual List<CloudItemInfo> GetAdditionalFiles(ICloudContext cloud, IList<CloudItemInfo> fileList, CloudItemInfo mainFile, string remoteFileName) =>
            new List<CloudItemInfo>() {mainFile};

        /// <summary>
        /// Lists the remote folder once and requires exactly one item whose Name equals the
        /// file-name part by ordinal comparison; "backups/db.bak" lists "backups" and looks for
        /// "db.bak". No match throws CannotFind with the full remote name, and several matches
        /// throw UnexpectedNumber listing them.
        /// </summary>
        private List<CloudItemInfo> PrepareFileListForDownload(string remoteFileName, bool withAdditionalFiles)
        {
            CloudFunx.Split(remoteFileName, out var path, out var fileName);

            var remoteItemList = this._cloudContext.List(path);
            var fileItem = remoteItemList.Where(fileInfoItem => fileName.Equals(fileInfoItem.Name)).ToList();

            if (fileItem.Count == 0)
            {
                throw new CloudException(string.Format(CannotFind, remoteFileName));
            }

            if (fileItem.Count > 1)
            {
                throw new CloudException(string.Format(UnexpectedNumber,
                    string.Join(", ", fileItem.Select(names => names.Name).ToArray())));
            }

            if (withAdditionalFiles == false)
            {
                return new List<CloudItemInfo>() { fileItem.First() };
            }

            return GetAdditionalFiles(this._cloudContext, remoteItemList, fileItem.First(), remoteFileName);
        }

        public bool BeginGroup() => this._cloudContext.BeginGroup();

        public void EndGroup()
        {
            this._cloudContext.EndGroup();
        }

        public bool InGroup => this._cloudContext.InGroup;

        /// <summary>
        /// Receives whole-operation percentages. The delegate is handed to the calculator when a
        /// transfer starts, so a handler added during a transfer is not called by that transfer.
        /// </summary>
        public event Action<int> Progress;

        public List<CloudItemInfo> List(string remotePath = null, bool recursive = false)
        {
            return this._cloudContext.List(remotePath, recursive);
        }

        /// <summary>
        /// Returns the local paths of all downloaded files in download order. For example, remote
        /// "backups/db.bak" into localPath C:\out moves an existing C:\out\db.bak to C:\out\db, or
        /// to C:\out\db1 and so on when that folder exists.
        /// </summary>
        public List<string> Download(string remoteFileName, string localPath, bool withDependentFiles)
        {
            if (string.IsNullOrEmpty(remoteFileName))
            {
                throw new CloudException(Resources.No_file_selected);
            }

            // Rejects a remote name that contains the local path as a substring; this check and
            // the empty-name check run before the context is called and are not logged by the
            // catch below.
            if(remoteFileName.Contains(localPath))
            {
                throw new CloudException(Resources.SourceContainsDestination);
            }

            var result = new List<string>();

            // Created before the try so the finally can complete it.
            var progress = CloudCoreFactory.CreateCloudProgressCalculator(Progress);

            try
            {
                // Paired with AfterExecution in the finally, which runs even when the lookup or a
                // transfer throws.
                this._cloudContext.BeforeExecution(CloudOperations.Download);
                
                var files = this.PrepareFileListForDownload(remoteFileName, withDependentFiles);

                // All sizes are registered before the first transfer because each registration
                // resets the calculator's total to the sum of the registered sizes.
                files.ForEach(f => progress.RegisterFile(f.Name, f.FileSize));

                // check for existing files
                var existingFiles = new List<string>();
                // Only names in the download list are checked; other files in localPath are left
                // alone.
                foreach (var f in files)
                {
                    var fullFileName = Path.Combine(localPath, f.Name);
                    if (File.Exists(fullFileName))
                    {
                        existingFiles.Add(fullFileName);
                    }
                }

                // move existing files to folder
                if (existingFiles.Any() && localPath != null)
                {
                    // The folder name comes from the remote file name without its extension, not
                    // from the clashing local files.
                    string filename = Path.GetFileName(remoteFileName);
                    string fullDirectoryName = Path.Combine(localPath, Path.GetFileNameWithoutExtension(filename));
                    MoveOldFilesToNewFolder(existingFiles, fullDirectoryName);
                }

                foreach (var f in files)
                {
                    try
                    {
                        this._cloudContext.DownloadSingleFile(f, localPath, progress);
                    }
                    catch (FileAlreadyExistsCloudException)
                    {
                        // A clash reported by the context is rethrown without deleting any local
                        // file.
                        throw;
                    }
                    catch (Exception)
                    {
                        // Any other failure deletes every file of the list from localPath,
                        // including ones already downloaded in this call, so no partial set is
                        // left; a file that cannot be deleted is only logged, and the original
                        // exception is still rethrown.
                        foreach (CloudItemInfo file in files)
                        {
                            var localFileName = Path.Combine(localPath, file.Name);

                            try
                            {
                                File.Delete(localFileName);
                            }
                            catch (Exception)
                            {
                                Logger.Error(string.Format(Resources.Cloud_Download_Cannot_delete_corrupted_file, localFileName));
                            }
                        }

                        throw;
                    }
                    
                    // Recorded only after the context returns; NextFile then drops the finished
                    // file from the head of the calculator's queue.
                    result.Add(Path.Combine(localPath, f.Name));
                    progress.NextFile();
                }

                return result;
            }
            catch (Exception ex)
            {
                // Failures inside the try, from the lookup, the move of old files or a transfer,
                // are logged once with their message and rethrown unchanged.
                Logger.Error(ex.Message);
                throw;
            }
            finally
            {
                // Raises 100 percent even after a failure, so a progress display always reaches
                // its end.
                progress?.Complete();

                this._cloudContext.AfterExecution(CloudOperations.Download);
            }
        }

        /// <summary>
        /// Returns the subset of localFiles that reached the cloud, in input order. An empty list
        /// throws CloudException after BeforeExecution, and AfterExecution still runs; every later
        /// failure is logged and not thrown, so callers must compare the result with the input to
        /// detect it.
        /// </summary>
        public List<string> Upload(IList<string> localFiles, string remotePath = null)
        {
            var copiedFiles = new List<string>();
            try
            {
                this._cloudContext.BeforeExecution(CloudOperations.Upload);

                if (localFiles.Count == 0)
                {
                    throw new CloudException(Resources.File_list_is_emtpy);
                }

                var progress = CloudCoreFactory.CreateCloudProgressCalculator(Progress);

                var vacantFiles = new List<string>();
                // A file whose size cannot be read is logged and left out; the rest are all
                // registered before any transfer so the total covers them all.
                foreach (var t in localFiles)
                {
                    try
                    {
                        var fileSize = CloudFunx.GetFileSize(t);
                        progress.RegisterFile(t, fileSize);
                        vacantFiles.Add(t);
                    }
                    catch (Exception ex)
                    {
                        this.Logger.Error(ex.Message);
                        this.Logger.Warning($"File '{t}' will be skipped");
                    }
                }

                try
                {
                    // The first missing file or failing transfer ends the loop, so later files are
                    // not attempted; files already copied stay in the result.
                    foreach (var t in vacantFiles)
                    {
                        if (string.IsNullOrEmpty(t))
                        {
                            throw new CloudException(Resources.File_name_is_empty);
                        }

                        if (File.Exists(t) == false)
                        {
                            throw new CloudException(
                                string.Format(Resources.DoUploadFiles_File___0___not_exists,
                                    t));
                        }

                        this._cloudContext.UploadSingleFile(t, remotePath, progress);
                        copiedFiles.Add(t);
                        progress.NextFile();
                    }
                }
                catch (CloudException ex)
                {
                    // Both handlers only log, so the method returns normally with the partial
                    // list.
                    this.Logger.Error(ex.Message);
                }
                catch (Exception ex)
                {
                    this.Logger.Error(ex.Message);
                }
                finally
                {
                    progress.Complete();
                }

                return copiedFiles;
            }
            finally
            {
                this._cloudContext.AfterExecution(CloudOperations.Upload);
            }
        }

        /// <summary>
        /// These members add nothing of their own; their behaviour, including on null or missing
        /// items, is the context's.
        /// </summary>
        public bool FileExists(string fileName) => this._cloudContext.FileExists(fileName);

        public void PrepareFolder(string path) => this._cloudContext.PrepareFolder(path);

        public bool FolderExists(string path) => this._cloudContext.FolderExists(path);

        public void DeleteFolder(string path) => this._cloudContext.DeleteFolder(path);

        public void Break() => _cloudContext.Break();

        public CloudTestResult Test() => this._cloudContext.Test();

        public void Delete(IEnumerable<string> files) => this._cloudContext.Delete(files);

        public byte[] ReadBytesFromFile(CloudItemInfo fileInfo, long offset, int length) => this._cloudContext.ReadBytesFromFile(fileInfo, offset, length);

        public byte[] ReadBytesFromFile(string remoteFileName, long offset, int length) => this._cloudContext.ReadBytesFromFile(remoteFileName, offset, length);
    }
}
