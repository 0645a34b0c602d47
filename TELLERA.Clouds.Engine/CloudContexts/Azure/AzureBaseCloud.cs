using System;
using System.Linq;
using System.Net;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using TELLERA.Clouds.Engine.CloudContexts.Common.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;

namespace TELLERA.Clouds.Engine.CloudContexts.Azure
{
    /// <summary>
    /// The blob client from the config, and what the Azure contexts share: blobs of the config's
    /// container by name, the existence checks and the folder calls. Blob storage has no folders:
    /// a folder is the prefix of the blob names in it, so it exists while a blob is under it.
    /// Preparing the root creates the container.
    /// </summary>
    public class AzureBaseCloud : CloudBase
    {
        protected AzureBaseCloud(AzureCloudConfig config, ICloudLogger logger)
            : base(logger)
        {
            Config = config ?? throw new ArgumentNullException(nameof(config));
            OperationContext = new OperationContext();
            if (Config.UseProxy)
            {
                OperationContext.Proxy = new WebProxy(Config.ProxyServer, Config.ProxyPort)
                {
                    Credentials = new NetworkCredential(Config.ProxyUsername, Config.ProxyPassword)
                };
            }
        }

        protected AzureCloudConfig Config { get; }

        protected OperationContext OperationContext { get; }

        protected TimeSpan Timeout => TimeSpan.FromSeconds(Config.Timeout > 0 ? Config.Timeout : 600);

        protected BlobRequestOptions BlobRequestOptions => new BlobRequestOptions { MaximumExecutionTime = Timeout, RetryPolicy = new NoRetry() };

        /// <summary>
        /// The storage emulator's account when Emulator is set, else the account's name and key,
        /// over https when Https is set.
        /// </summary>
        protected static CloudBlobClient CreateAzureBlobClient(AzureCloudConfig config)
        {
            var account = config.Emulator
                ? CloudStorageAccount.DevelopmentStorageAccount
                : new CloudStorageAccount(new StorageCredentials(config.AccountName, config.AccountKey), config.Https);
            return account.CreateCloudBlobClient();
        }

        protected static CloudBlobContainer GetContainer(CloudBlobClient client, AzureCloudConfig config)
        {
            return client.GetContainerReference(config.Container);
        }

        protected CloudBlockBlob InitBlobReference(string name)
        {
            return GetContainer(CreateAzureBlobClient(Config), Config).GetBlockBlobReference(name);
        }

        /// <summary>
        /// Runs a request, turning the service's 403 into AccessDeniedCloudException.
        /// </summary>
        protected T Execute<T>(Func<T> request)
        {
            try
            {
                return request();
            }
            catch (StorageException e) when (e.RequestInformation?.HttpStatusCode == 403)
            {
                throw new AccessDeniedCloudException(e);
            }
        }

        public bool FileExists(string fileName)
        {
            Logger.Info(Resources.CheckFile);
            return Execute(() => InitBlobReference(fileName).Exists(BlobRequestOptions, OperationContext));
        }

        public void PrepareFolder(string path)
        {
            Logger.Info(string.Format(Resources.CreateFolder, path));
            Execute(() => GetContainer(CreateAzureBlobClient(Config), Config).CreateIfNotExists(BlobRequestOptions, OperationContext));
        }

        public bool FolderExists(string path)
        {
            Logger.Info(Resources.CheckDir);
            return Execute(() => Blobs(path).Any());
        }

        /// <summary>
        /// Deletes every blob under the folder; an empty path is ignored, so the container is never
        /// emptied.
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
                foreach (var blob in Blobs(path).ToList())
                {
                    blob.DeleteIfExists(DeleteSnapshotsOption.IncludeSnapshots, null, BlobRequestOptions, OperationContext);
                }

                return true;
            });
        }

        private System.Collections.Generic.IEnumerable<CloudBlockBlob> Blobs(string folder)
        {
            return GetContainer(CreateAzureBlobClient(Config), Config)
                .ListBlobs(folder.TrimEnd('/') + "/", true, BlobListingDetails.None, BlobRequestOptions, OperationContext)
                .OfType<CloudBlockBlob>();
        }

        public void Break()
        {
            Logger.Warning("Aborting...");
            BreakVar = true;
        }
    }
}
