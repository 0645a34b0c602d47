/*
 * Performs folder, file-existence, size, rename and delete operations on an SFTP server through an
 * SftpClientBridge taken from a session. Each server call runs inside Session.Execute. Most public
 * methods first turn the caller's name into a full remote path with CompleteName, which prefixes
 * Config.RemotePath unless the name already starts with it; DeleteFile, GetFileSize and
 * IsFileExists use the path as given. DeleteFile, PrepareFolder and FolderExists map the SSH
 * library's permission-denied error to AccessDeniedCloudException. Break sets a flag that derived
 * classes can read and then breaks the session.
 */
using System;
using System.IO;
using System.Linq;

using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.CloudContexts.Common.Classes;
using TELLERA.Clouds.Engine.Properties;
using Renci.SshNet.Common;

namespace TELLERA.Clouds.Engine.CloudContexts.Sftp
{
    public class SftpBaseCloud : SessionCloudBase
    {
        protected SftpBaseCloud(SftpCloudConfig config, ICloudSession<SftpClientBridge> session, ICloudLogger logger)
            : base(session, logger)
        {
            // A null config throws before anything else runs; the session's Client is read once
            // here and kept for the object's lifetime.
            Config = config ?? throw new ArgumentNullException(nameof(config));
            Client = session.Client;
            SimpleUpload = false;
            //we added this, but it is questional
            if (!Config.RemotePath.StartsWith(Config.Separator))
            {
                // This changes the shared config object itself. For example, RemotePath "backup"
                // with separator "/" becomes "/backup", and later prefix checks in CompleteName
                // and FileExists compare against that form.
                Config.RemotePath = Config.Separator + Config.RemotePath;
            }
        }

        /// <summary>
        /// Creates each missing level of a path, parent before child. Example: "/data/a/b" splits
        /// into data, a and b, then "/data", "/data/a" and "/data/a/b" are checked in turn and any
        /// for which DoFolderExists is false is created. Levels are rejoined with "/" and given a
        /// leading "/" whatever Config.Separator is. An empty path creates nothing.
        /// </summary>
        private void DoCreateFolder(string path)
        {
            //https://stackoverflow.com/questions/37145034/sftpclient-createdirectory-recursively
            var folders = path.Split(new[] { Config.Separator }, StringSplitOptions.RemoveEmptyEntries).ToList();
            for (var i = 0; i < folders.Count; i++)
            {
                var newPath = i > 0
                    ? string.Join("/", folders.GetRange(0, i + 1).ToArray())
                    : folders[i];
                var fulldirpath = "/" + newPath;
                // Each level is checked as the absolute path it is, without CompleteName, so the
                // levels above RemotePath are found too.
                if (!DoFolderExists(fulldirpath))
                    Client.CreateDirectory(fulldirpath);
            }
        }
        /// <summary>
        /// Returns true only for a regular file, so a directory at the path gives false. A missing
        /// path gives false; every other error, including permission errors, goes back to the
        /// caller.
        /// </summary>
        private bool DoFileExists(string fileName)
        {
            try
            {
                //we added in here the extra "IsFile" control, because of Exists is not working on iMacos        
                return Client.Get(fileName).IsRegularFile;
            }
            catch (Exception e)
            {
                //Linux/local
                if (e is SftpPathNotFoundException)
                    return false;
                throw;
            }
        }

        /// <summary>
        /// Works like DoFileExists but tests IsDirectory, so an existing regular file at the path
        /// gives false.
        /// </summary>
        private bool DoFolderExists(string fileName)
        {
            try
            {
                return Client.Get(fileName).IsDirectory;
            }
            catch (Exception e)
            {
                //Linux/local
                if (e is SftpPathNotFoundException)
                    return false;
                throw;
            }
        }
        /// <summary>
        /// Delete file
        /// </summary>
        /// <param name="fileName"></param>
        protected void DeleteFile(string fileName)
        {
            Logger.Info(string.Format(Resources.Delete_file, fileName));

            // fileName is not passed through CompleteName, so callers supply the full remote path;
            // permission denial is rethrown as AccessDeniedCloudException from inside the
            // delegate.
            Session.Execute(() =>
            {
                try
                {
                    Client.DeleteFile(fileName);
                }
                catch (SftpPermissionDeniedException e)
                {
                    throw new AccessDeniedCloudException(e);
                }
            });
        }

        protected void ChangeWorkingDirectory(string path)
        {
            // Calls the bridge directly, outside Session.Execute.
            Client.ChangeDirectory(path);
        }
        protected string CompleteName(string name)
        {
            // Example: with RemotePath "/root", "a.txt" is joined under "/root" while
            // "/root/a.txt" is returned unchanged. The test is a plain string prefix, so any name
            // starting with the RemotePath characters counts as already complete.
            return !name.StartsWith(Config.RemotePath) ? JoinPath(Config.RemotePath, name) : name;
        }

        public override string JoinPath(string path1, string path2)
        {
            return CloudFunx.Join(path1, path2, Config.Separator);
        }

        public void RenameFile(string fileName, string newFileName)
        {
            // Both names are completed before logging, so the log shows the full remote paths that
            // are sent to the server.
            var oldName = CompleteName(fileName);
            var newName = CompleteName(newFileName);

            Logger.Info(string.Format(Resources.Rename, oldName, newName));

            Session.Execute(() =>
            {
                Client.RenameFile(oldName, newName);
            });
        }
        protected bool IsFileSizeEqual(string localPath, string remotePath)
        {
            var localSize = CloudFunx.GetFileSize(localPath);
            // GetFileSize returns -1 when the remote file is missing, and that -1 is compared with
            // the local size like any other value.
            var remoteSize = GetFileSize(remotePath);
            return localSize == remoteSize;
        }

        /// <summary>
        /// Return file size, if no file then -1
        /// </summary>
        /// <param name="path"></param>
        public long GetFileSize(string path)
        {
            // The existence check and the size read run as two separate Session.Execute calls, and
            // the path is used without CompleteName.
            if (!IsFileExists(path))
                return -1;

            Logger.Info(string.Format(Resources.GetFileSize, path));

            return Session.Execute(() => Client.Get(path).Length);
        }

        public void Break()
        {
            Logger.Warning("Aborting...");

            //breaking waiting loop during upload!
            BreakVar = true;
            // BreakVar has a private setter and this class only ever sets it to true, so once
            // Break has run the flag stays set for this object.
            Session.Break();
        }
        protected bool IsFileExists(string path)
        {
            Logger.Info(string.Format(Resources.CheckFile, path));

            // No path completion and no permission mapping happen here, so a permission error
            // surfaces as the SSH library's exception.
            return Session.Execute(() => DoFileExists(path));
        }

        #region [ ICloudProvider ]

        public void PrepareFolder(string path)
        {
            var remotePath = CompleteName(path);
            Logger.Info(string.Format(Resources.CreateFolder, remotePath));
            Session.Execute(() =>
            {
                try
                {
                    // DoCreateFolder creates the completed path level by level, so missing
                    // intermediate folders, including the levels of RemotePath, are made as well.
                    DoCreateFolder(remotePath);
                }
                catch (SftpPermissionDeniedException e)
                {
                    throw new AccessDeniedCloudException(e);
                }
            });
        }
        public bool FolderExists(string path)
        {
            var remotePath = CompleteName(path);
            Logger.Info(string.Format(Resources.CheckDir, remotePath));

            return Session.Execute(() =>
            {
                try
                {
                    // A missing folder gives false, and a permission denial becomes
                    // AccessDeniedCloudException.
                    return DoFolderExists(remotePath);
                }
                catch (SftpPermissionDeniedException e)
                {
                    throw new AccessDeniedCloudException(e);
                }
            });
        }
        public void DeleteFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                // A null or empty path returns before any logging or server call.
                return;
            }

            var remotePath = CompleteName(path);

            Logger.Info(string.Format(Resources.Delete_folder, remotePath));
            // Unlike PrepareFolder, the delete has no permission mapping.
            Session.Execute(() => Client.DeleteDirectory(remotePath));
        }

        /// <summary>
        /// Check file is exists
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool FileExists(string fileName)
        {
            // Path.GetFileName yields null or empty for a null input or a path ending in a
            // separator, such as "dir/", so these report false without contacting the server.
            if (string.IsNullOrEmpty(Path.GetFileName(fileName)))
            {
                return false;
            }

            // Applies the same prefix rule as CompleteName, written out inline.
            var remoteFileName = fileName.StartsWith(Config.RemotePath) ? fileName : JoinPath(Config.RemotePath, fileName);
            // The flag is set on the shared session before the check and is not reset afterwards.
            Session.UseAttemptShortlist = true;

            return Session.Execute(() => IsFileExists(remoteFileName));
        }
        #endregion [ ICloudProvider ]
        protected SftpClientBridge Client { get; }
        /// <summary>
        /// for aborting process
        /// </summary>
        protected bool BreakVar { get; private set; }
        protected SftpCloudConfig Config { get; }
        /// <summary>
        /// Outside code can set this value, but only derived classes can read it; the constructor
        /// starts it at false.
        /// </summary>
        public bool SimpleUpload { protected get; set; }
    }
}
