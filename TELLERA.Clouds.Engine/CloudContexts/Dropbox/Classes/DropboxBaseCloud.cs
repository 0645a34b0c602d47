using System;
using TELLERA.Clouds.Engine.CloudContexts.Common.Classes;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Helpers;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;
using TELLERA.OAuthorization.Classes;
using TELLERA.OAuthorization.Interfaces;
using Newtonsoft.Json.Linq;

namespace TELLERA.Clouds.Engine.CloudContexts.Dropbox.Classes
{
    /// <summary>
    /// What the Dropbox contexts share: the API client, signed in through the Dropbox sign-in
    /// client; paths under the config's path ("/" being the root); the calls retried by the
    /// attempt list; metadata and the folder calls.
    /// </summary>
    public abstract class DropboxBaseCloud : OAuthCloudBase
    {
        private protected DropboxBaseCloud(DropboxCloudConfig config, ICloudLogger logger, IOAuthorizationCredentials oAuthCredentials)
            : base(logger, new DropBoxOAuthorization2Client(oAuthCredentials, Proxy(config)), config.RefreshToken!)
        {
            Config = config;
            if (Config.Path == null || !Config.Path.StartsWith("/"))
            {
                Config.Path = "/" + Config.Path;
            }

            Client = new DropboxClient(Proxy(config), () => AccessToken);
        }

        private static System.Net.WebProxy? Proxy(DropboxCloudConfig config)
        {
            return CreateProxy(config.UseProxy, config.ProxyServer, config.ProxyPort, config.ProxyUsername, config.ProxyPassword);
        }

        protected DropboxCloudConfig Config { get; }

        private protected DropboxClient Client { get; }

        protected string CompleteName(string name)
        {
            return !name.StartsWith(Config.Path) ? JoinPath(Config.Path, name) : name;
        }

        /// <summary>
        /// Dropbox names the root "" and every other path without a trailing "/".
        /// </summary>
        protected static string ToDropboxPath(string path)
        {
            return path.TrimEnd('/');
        }

        protected T Execute<T>(Func<T> action)
        {
            return CloudSessionHelper.DoInAttempt(action, Logger, () => BreakVar, Attempts, OnConnectionAttempt);
        }

        /// <summary>
        /// The item's metadata, or null when there is none.
        /// </summary>
        protected JObject? GetMetadata(string path)
        {
            return Execute(() =>
            {
                try
                {
                    return Client.Rpc("files/get_metadata", new { path = ToDropboxPath(path) });
                }
                catch (CloudException e) when (!(e is AccessDeniedCloudException) && e.Message.StartsWith("path/not_found"))
                {
                    return null;
                }
            });
        }

        public bool FileExists(string fileName)
        {
            Logger.Info(Resources.CheckFile);
            return (string?)GetMetadata(CompleteName(fileName))?[".tag"] == "file";
        }

        public bool FolderExists(string path)
        {
            Logger.Info(Resources.CheckDir);
            var folder = CompleteName(path);
            return folder == "/" || (string?)GetMetadata(folder)?[".tag"] == "folder";
        }

        /// <summary>
        /// Dropbox creates the missing parents with the folder.
        /// </summary>
        public void PrepareFolder(string path)
        {
            var folder = CompleteName(path);
            Logger.Info(string.Format(Resources.CreateFolder, folder));
            if (!FolderExists(folder))
            {
                Execute(() => Client.Rpc("files/create_folder_v2", new { path = ToDropboxPath(folder) }));
            }
        }

        /// <summary>
        /// Deletes the folder with its contents; an empty path is ignored.
        /// </summary>
        public void DeleteFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            Logger.Info(Resources.Delete_folder);
            DeleteItem(CompleteName(path));
        }

        protected void DeleteItem(string path)
        {
            Execute(() => Client.Rpc("files/delete_v2", new { path = ToDropboxPath(path) }));
        }

        /// <summary>
        /// The bytes of a file from offset, length of them; fewer is an error.
        /// </summary>
        protected byte[] ReadRange(string path, long offset, int length)
        {
            return Execute(() =>
            {
                using (var stream = Client.Download(ToDropboxPath(path), offset, offset + length - 1))
                {
                    return ReadBytes(stream, length);
                }
            });
        }

        public void Break()
        {
            Logger.Warning("Aborting...");
            BreakVar = true;
        }
    }
}
