using System;
using System.Collections.Generic;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Helpers;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Enums;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;
using TELLERA.OAuthorization.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes
{
    /// <summary>
    /// A streamed upload through one resumable session: each part is sent when the next one
    /// comes, since only the last part may carry the total size, which the finish sends. Streamed
    /// reads by token get byte ranges. The parts come in order.
    /// </summary>
    public class GoogleDriveStreamCloud : GoogleDriveBaseCloud, ICloudStreamContext
    {
        private readonly GoogleDriveCloudStreamHelper _helper;
        private string? _uploadUrl;
        private long _sentBytes;

        public GoogleDriveStreamCloud(GoogleDriveCloudConfig config, ICloudLogger logger, IOAuthorizationCredentials oAuthCredentials)
            : base(config, logger, oAuthCredentials)
        {
            _helper = new GoogleDriveCloudStreamHelper(response => OnCallback?.Invoke(response), remoteFileName =>
            {
                Logger.Info(string.Format(Resources.Started_upload_file___0_, remoteFileName));
                _sentBytes = 0;
                _uploadUrl = StartUploadSession(remoteFileName);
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
            if (_uploadUrl == null)
            {
                throw new CloudException(Resources.StreamProcess_Multipart_upload_is_not_started_);
            }

            if (offset != _helper.CountOfReceivedBytes)
            {
                throw new StreamPositionCloudException(Resources.StreamGoogleCanNotUseSeek);
            }

            SendLastPart(-1);
            _helper.UploadPart(data, offset);
        }

        public void FinishUpload()
        {
            if (SendLastPart(_helper.CountOfReceivedBytes) == null)
            {
                throw new CloudException(Resources.GoogleDriveStreamCloud_StreamProcess_Commit_was_expected);
            }

            _helper.FinishUpload();
            _uploadUrl = null;
            OnCallback?.Invoke(CloudResponse.Closed);
        }

        private GoogleDriveCloudItem? SendLastPart(long fileSize)
        {
            var part = _helper.LastLoadedPart;
            if (part == null || _sentBytes == _helper.CountOfReceivedBytes)
            {
                return null;
            }

            var item = Execute(() => Client.UploadFilePart(fileSize, _sentBytes, _sentBytes + part.Length, part, _uploadUrl!));
            _sentBytes += part.Length;
            return item;
        }

        public int OpenRead(string fileName)
        {
            SplitPath(CompleteName(fileName), out var parent, out var name);
            return OpenToken(Execute(() => Client.GetCloudItem(parent, name, false)).Id!);
        }

        public byte[] Read(int token, long offset, int length)
        {
            var id = TokenFile(token);
            return Execute(() =>
            {
                using (var part = Client.DownloadFilePart(id, offset, offset + length - 1))
                {
                    return ReadBytes(part, length);
                }
            });
        }
    }
}
