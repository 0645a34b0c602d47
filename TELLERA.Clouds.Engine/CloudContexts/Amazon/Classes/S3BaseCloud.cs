using System;
using System.Linq;
using System.Net;
using Amazon;
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using Amazon.S3;
using Amazon.S3.Model;
using TELLERA.Clouds.Engine.CloudContexts.Amazon.Enums;
using TELLERA.Clouds.Engine.CloudContexts.Common.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;

namespace TELLERA.Clouds.Engine.CloudContexts.Amazon.Classes
{
    /// <summary>
    /// The S3 client from the config, and what the S3 contexts share: keys under the config's path,
    /// the existence checks and the folder calls. S3 has no folders: a folder is the prefix of the
    /// keys in it, so it exists while a key is under it.
    /// </summary>
    public class S3BaseCloud : CloudBase
    {
        protected const string ErrorCodeAccessDenied = "AccessDenied";

        protected S3BaseCloud(S3CloudConfig config, ICloudLogger logger)
            : base(logger)
        {
            Config = config ?? throw new ArgumentNullException(nameof(config));
        }

        protected S3CloudConfig Config { get; }

        protected AmazonS3Client Client { get; private set; }

        protected TimeSpan Timeout => TimeSpan.FromSeconds(Config.TimeoutInSec);

        protected void InitConnection()
        {
            var s3Config = new AmazonS3Config
            {
                UseHttp = Config.Protocol == S3Protocol.Http,
                Timeout = Timeout,
                MaxErrorRetry = 0,
                // Checksums only where a request needs one, as S3-compatible storages expect.
                RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED
            };
            if (string.IsNullOrEmpty(Config.ServiceUrl))
            {
                s3Config.RegionEndpoint = RegionEndpoint.GetBySystemName(Config.Region);
            }
            else
            {
                s3Config.ServiceURL = Config.ServiceUrl;
                s3Config.AuthenticationRegion = Config.Region;
                s3Config.ForcePathStyle = true;
            }

            if (Config.UseProxy)
            {
                s3Config.ProxyHost = Config.ProxyServer;
                s3Config.ProxyPort = Config.ProxyPort;
                s3Config.ProxyCredentials = new NetworkCredential(Config.ProxyUsername, Config.ProxyPassword);
            }

            Client = string.IsNullOrEmpty(Config.ServiceUrl)
                ? new AmazonS3Client(Config.AccessKey, Config.SecretKey, s3Config)
                : new CompatibleClient(Config.AccessKey, Config.SecretKey, s3Config);
        }

        /// <summary>
        /// A client for an S3-compatible storage, which sends each body whole: such storages may
        /// not read the aws-chunked encoding that the SDK uses by default.
        /// </summary>
        private class CompatibleClient : AmazonS3Client
        {
            public CompatibleClient(string accessKey, string secretKey, AmazonS3Config config)
                : base(accessKey, secretKey, config)
            {
            }

            protected override void CustomizeRuntimePipeline(RuntimePipeline pipeline)
            {
                base.CustomizeRuntimePipeline(pipeline);
                pipeline.AddHandlerBefore<Signer>(new WholeBody());
            }
        }

        private class WholeBody : PipelineHandler
        {
            public override void InvokeSync(IExecutionContext executionContext)
            {
                executionContext.RequestContext.Request.UseChunkEncoding = false;
                base.InvokeSync(executionContext);
            }
        }

        protected static S3StorageClass ToS3StorageClass(S3StorageClassType storageClass)
        {
            switch (storageClass)
            {
                case S3StorageClassType.Standard:
                    return S3StorageClass.Standard;
                case S3StorageClassType.ReducedRedundancy:
                    return S3StorageClass.ReducedRedundancy;
                case S3StorageClassType.StandardInfrequentAccess:
                    return S3StorageClass.StandardInfrequentAccess;
                default:
                    throw new ArgumentOutOfRangeException(nameof(storageClass));
            }
        }

        protected InitiateMultipartUploadResponse StartMultipartUpload(string remoteFile)
        {
            return Execute(() => Client.InitiateMultipartUpload(new InitiateMultipartUploadRequest
            {
                BucketName = Config.Bucket,
                Key = remoteFile,
                StorageClass = ToS3StorageClass(Config.StorageClass)
            }));
        }

        protected string CompleteName(string name)
        {
            return !name.StartsWith(Config.Path) ? JoinPath(Config.Path, name) : name;
        }

        /// <summary>
        /// Runs a request with the client made on first use, turning S3's refusal into
        /// AccessDeniedCloudException.
        /// </summary>
        protected T Execute<T>(Func<T> request)
        {
            if (Client == null)
            {
                InitConnection();
            }

            try
            {
                return request();
            }
            catch (AmazonS3Exception e) when (e.ErrorCode == ErrorCodeAccessDenied)
            {
                throw new AccessDeniedCloudException(e);
            }
        }

        protected bool IsFileExists(string remoteFile)
        {
            Logger.Info(Resources.CheckFile);
            try
            {
                Execute(() => Client.GetObjectMetadata(Config.Bucket, remoteFile));
                return true;
            }
            catch (AmazonS3Exception e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
        }

        public bool FileExists(string fileName)
        {
            return IsFileExists(CompleteName(fileName));
        }

        public void PrepareFolder(string path)
        {
            Logger.Info(string.Format(Resources.CreateFolder, CompleteName(path)));
        }

        public bool FolderExists(string path)
        {
            Logger.Info(Resources.CheckDir);
            return Execute(() => Client.ListObjects(new ListObjectsRequest { BucketName = Config.Bucket, Prefix = FolderPrefix(path), MaxKeys = 1 })).S3Objects.Any();
        }

        /// <summary>
        /// Deletes every key under the folder; an empty path is ignored, so the config's path is
        /// never emptied.
        /// </summary>
        public void DeleteFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            Logger.Info(Resources.Delete_folder);
            var keys = Execute(() => Client.ListObjects(new ListObjectsRequest { BucketName = Config.Bucket, Prefix = FolderPrefix(path) })).S3Objects;
            if (keys.Count > 0)
            {
                Execute(() => Client.DeleteObjects(new DeleteObjectsRequest
                {
                    BucketName = Config.Bucket,
                    Objects = keys.Select(key => new KeyVersion { Key = key.Key }).ToList()
                }));
            }
        }

        private string FolderPrefix(string path)
        {
            return CompleteName(path).TrimEnd('/') + "/";
        }

        public void Break()
        {
            Logger.Warning("Aborting...");
            BreakVar = true;
        }
    }
}
