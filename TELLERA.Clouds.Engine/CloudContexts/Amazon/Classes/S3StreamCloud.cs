using System;
using System.Collections.Generic;
using System.IO;
using Amazon.S3.Model;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.Core.Enums;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Helpers;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;

namespace TELLERA.Clouds.Engine.CloudContexts.Amazon.Classes
{
    /// <summary>
    /// A streamed upload as an S3 multipart upload, a part a call, completed at the finish; the
    /// parts come in order. Streamed reads by token get byte ranges.
    /// </summary>
    public class S3StreamCloud : S3BaseCloud, ICloudStreamContext
    {
        private readonly BaseStreamCloudHelper _helper;
        private readonly List<PartETag> _parts = new List<PartETag>();
        private InitiateMultipartUploadResponse _upload;

        public S3StreamCloud(S3CloudConfig config, ICloudLogger logger)
            : base(config, logger)
        {
            _helper = new BaseStreamCloudHelper(response => OnCallback?.Invoke(response), remoteFileName =>
            {
                Logger.Info(string.Format(Resources.Started_upload_file___0_, remoteFileName));
                _parts.Clear();
                _upload = StartMultipartUpload(CompleteName(remoteFileName));
            });
        }

        public event Action<CloudResponse> OnCallback;

        public long PartSize => Config.EncourageFileSize;

        public void StartUploadFileProcess(string remoteFileName, bool chunked)
        {
            _helper.StartUploadFileProcess(remoteFileName, chunked);
        }

        public void UploadPart(byte[] data, long offset)
        {
            if (_upload == null)
            {
                throw new CloudException(Resources.StreamProcess_Multipart_upload_is_not_started_);
            }

            if (offset != _helper.CountOfReceivedBytes)
            {
                throw new StreamPositionCloudException(Resources.StreamS3CanNotUseSeek);
            }

            _helper.UploadPart(data, offset);
            var response = Execute(() => Client.UploadPart(new UploadPartRequest
            {
                BucketName = _upload.BucketName,
                Key = _upload.Key,
                UploadId = _upload.UploadId,
                PartNumber = _parts.Count + 1,
                InputStream = new MemoryStream(data)
            }));
            _parts.Add(new PartETag(response.PartNumber, response.ETag));
        }

        public void FinishUpload()
        {
            _helper.FinishUpload();
            Execute(() => Client.CompleteMultipartUpload(new CompleteMultipartUploadRequest
            {
                BucketName = _upload.BucketName,
                Key = _upload.Key,
                UploadId = _upload.UploadId,
                PartETags = _parts
            }));
            _upload = null;
            OnCallback?.Invoke(CloudResponse.Closed);
        }

        public int OpenRead(string fileName)
        {
            var remoteFile = CompleteName(fileName);
            if (!IsFileExists(remoteFile))
            {
                throw new CloudException(Resources.File_not_found_on_the_cloud);
            }

            return OpenToken(remoteFile);
        }

        public byte[] Read(int token, long offset, int length)
        {
            var remoteFile = TokenFile(token);
            using (var response = Execute(() => Client.GetObject(new GetObjectRequest
            {
                BucketName = Config.Bucket,
                Key = remoteFile,
                ByteRange = new ByteRange(offset, offset + length - 1)
            })))
            {
                return ReadBytes(response.ResponseStream, length);
            }
        }
    }
}
