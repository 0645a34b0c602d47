using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsAzure.Storage.Blob;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Enums;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Helpers;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;
using TELLERA.Memory.Stream.Classes;

namespace TELLERA.Clouds.Engine.CloudContexts.Azure
{
    /// <summary>
    /// A streamed upload as blocks of one block blob, a block a part, committed in the order of
    /// their offsets at the finish. Streamed reads by token get byte ranges.
    /// </summary>
    public class AzureStreamCloud : AzureBaseCloud, ICloudStreamContext
    {
        private readonly BaseStreamCloudHelper _helper;
        private readonly SortedDictionary<long, string> _blocks = new SortedDictionary<long, string>();
        private CloudBlockBlob _blob;

        public AzureStreamCloud(AzureCloudConfig config, ICloudLogger logger)
            : base(config, logger)
        {
            _helper = new BaseStreamCloudHelper(response => OnCallback?.Invoke(response), remoteFileName =>
            {
                Logger.Info(string.Format(Resources.Started_upload_file___0_, remoteFileName));
                _blocks.Clear();
                _blob = InitBlobReference(remoteFileName);
            });
        }

        public event Action<CloudResponse> OnCallback;

        public long PartSize => CloudConsts.BufferSize;

        public void StartUploadFileProcess(string remoteFileName, bool chunked)
        {
            _helper.StartUploadFileProcess(remoteFileName, chunked);
        }

        public void UploadPart(byte[] data, long offset)
        {
            if (_blob == null)
            {
                throw new CloudException(Resources.StreamProcess_Multipart_upload_is_not_started_);
            }

            _helper.UploadPart(data, offset);
            var blockId = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            using (var stream = MemoryStreamProvider.GetStream(data))
            {
                Execute(() =>
                {
                    _blob.PutBlock(blockId, stream, null, null, BlobRequestOptions, OperationContext);
                    return true;
                });
            }

            _blocks[offset] = blockId;
        }

        public void FinishUpload()
        {
            _helper.FinishUpload();
            Execute(() =>
            {
                _blob.PutBlockList(_blocks.Values.ToList(), null, BlobRequestOptions, OperationContext);
                return true;
            });
            _blob = null;
            OnCallback?.Invoke(CloudResponse.Closed);
        }

        public int OpenRead(string fileName)
        {
            if (!FileExists(fileName))
            {
                throw new CloudException(Resources.File_not_found_on_the_cloud);
            }

            return OpenToken(fileName);
        }

        public byte[] Read(int token, long offset, int length)
        {
            var fileName = TokenFile(token);
            var bytes = new byte[length];
            var read = Execute(() => InitBlobReference(fileName).DownloadRangeToByteArray(bytes, 0, offset, length, null, BlobRequestOptions, OperationContext));
            if (read != length)
            {
                throw new CloudException(string.Format(Resources.Read__0__bytes_instead__1_, read, length));
            }

            return bytes;
        }
    }
}
