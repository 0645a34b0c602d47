using System;
using System.Collections.Generic;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Enums;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Helpers;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;
using TELLERA.OAuthorization.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Dropbox.Classes
{
    /// <summary>
    /// A streamed upload through one upload session, a part a call, committed at the finish; the
    /// parts come in order. Streamed reads by token get byte ranges.
    /// </summary>
    public class DropboxStreamCloud : DropboxBaseCloud, ICloudStreamContext
    {
        private readonly BaseStreamCloudHelper _helper;
        private string? _remoteFile;
        private string? _sessionId;

        public DropboxStreamCloud(DropboxCloudConfig config, ICloudLogger logger, IOAuthorizationCredentials oAuthCredentials)
            : base(config, logger, oAuthCredentials)
        {
            _helper = new BaseStreamCloudHelper(response => OnCallback?.Invoke(response), remoteFileName =>
            {
                Logger.Info(string.Format(Resources.Started_upload_file___0_, remoteFileName));
                _remoteFile = CompleteName(remoteFileName);
                _sessionId = (string?)Execute(() => Client.Upload("files/upload_session/start", new { close = false }, new byte[0]))["session_id"];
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
            if (_sessionId == null)
            {
                throw new CloudException(Resources.StreamProcess_Multipart_upload_is_not_started_);
            }

            if (offset != _helper.CountOfReceivedBytes)
            {
                throw new StreamPositionCloudException(Resources.StreamDboxCanNotUseSeek);
            }

            var cursor = new { session_id = _sessionId, offset };
            Execute(() => Client.Upload("files/upload_session/append_v2", new { cursor, close = false }, data));
            _helper.UploadPart(data, offset);
        }

        public void FinishUpload()
        {
            _helper.FinishUpload();
            var cursor = new { session_id = _sessionId, offset = _helper.CountOfReceivedBytes };
            var commit = new { path = ToDropboxPath(_remoteFile!), mode = "add", autorename = false };
            Execute(() => Client.Upload("files/upload_session/finish", new { cursor, commit }, new byte[0]));
            _sessionId = null;
            OnCallback?.Invoke(CloudResponse.Closed);
        }

        public int OpenRead(string fileName)
        {
            if (!FileExists(fileName))
            {
                throw new CloudException(Resources.File_not_found_on_the_cloud);
            }

            return OpenToken(CompleteName(fileName));
        }

        public byte[] Read(int token, long offset, int length)
        {
            return ReadRange(TokenFile(token), offset, length);
        }
    }
}
