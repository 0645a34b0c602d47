using System;
using System.Linq;
using System.Net;
using TELLERA.Clouds.Engine.CloudContexts.Common.Classes;
using TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Exceptions;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;
using TELLERA.OAuthorization.Classes;
using TELLERA.OAuthorization.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes
{
    /// <summary>
    /// What the Google Drive contexts share: the Drive client, signed in through the Google sign-in
    /// client; paths under the config's path; the uploads' first steps and the folder calls.
    /// </summary>
    public class GoogleDriveBaseCloud : OAuthCloudBase
    {
        private readonly GoogleDriveRequestFactory _factory;
        private GoogleDriveClient? _client;

        protected GoogleDriveBaseCloud(GoogleDriveCloudConfig config, ICloudLogger logger, IOAuthorizationCredentials oAuthCredentials)
            : base(logger, new GoogleOAuthorization2Client(oAuthCredentials, Proxy(config)), config.RefreshToken!)
        {
            Config = config;
            if (Config.Path == null || !Config.Path.StartsWith("/"))
            {
                Config.Path = "/" + Config.Path;
            }

            _factory = new GoogleDriveRequestFactory(Proxy(config));
        }

        private static WebProxy? Proxy(GoogleDriveCloudConfig config)
        {
            return CreateProxy(config.UseProxy, config.ProxyServer, config.ProxyPort, config.ProxyUsername, config.ProxyPassword);
        }

        protected GoogleDriveCloudConfig Config { get; }

        private protected GoogleDriveClient Client => _client ??= new GoogleDriveClient(_factory, () => AccessToken);

        protected string CompleteName(string name)
        {
            return !name.StartsWith(Config.Path) ? JoinPath(Config.Path, name) : name;
        }

        protected static void SplitPath(string path, out string parent, out string name)
        {
            CloudFunx.Split(path, out parent, out name);
        }

        protected string StartUploadSession(string remoteName)
        {
            SplitPath(CompleteName(remoteName), out var parent, out var name);
            return Execute(() => Client.StartUploadSession(parent, name));
        }

        /// <summary>
        /// Creates the file and sends its content in one request, then reads its whole metadata.
        /// </summary>
        private protected GoogleDriveCloudItem SimpleUpload(string remoteName, long size, byte[] bytes)
        {
            SplitPath(CompleteName(remoteName), out var parent, out var name);
            return Execute(() =>
            {
                Client.SimpleUpload(Client.CreateCloudItem(parent, name, false).Id!, bytes);
                return Client.GetCloudItem(parent, name, false);
            });
        }

        /// <summary>
        /// Runs Drive calls, turning Drive's 403 into AccessDeniedCloudException.
        /// </summary>
        protected T Execute<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (GoogleCloudServiceException e) when (e.Code == 403)
            {
                throw new AccessDeniedCloudException(e.Message);
            }
        }

        public bool FileExists(string fileName)
        {
            SplitPath(CompleteName(fileName), out var parent, out var name);
            Logger.Info(Resources.CheckFile);
            return Execute(() => Client.FindFolder(parent) != null && Client.GetCloudItems(parent, name, false).Any());
        }

        public void PrepareFolder(string path)
        {
            var folder = CompleteName(path);
            Logger.Info(string.Format(Resources.CreateFolder, folder));
            Execute(() =>
            {
                var parent = "/";
                foreach (var name in folder.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var level = JoinPath(parent, name);
                    if (Client.FindFolder(level) == null)
                    {
                        Client.CreateCloudItem(parent, name, true);
                    }

                    parent = level;
                }

                return true;
            });
        }

        public bool FolderExists(string path)
        {
            Logger.Info(Resources.CheckDir);
            return Execute(() => Client.FindFolder(CompleteName(path)) != null);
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
            Execute(() =>
            {
                var id = Client.FindFolder(CompleteName(path));
                if (id != null)
                {
                    Client.Delete(id);
                }

                return true;
            });
        }

        public void Break()
        {
            Logger.Warning("Aborting...");
            BreakVar = true;
        }
    }
}
