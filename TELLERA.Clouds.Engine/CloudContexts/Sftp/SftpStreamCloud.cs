using System;
using System.IO;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.Core.Enums;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Helpers;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;

namespace TELLERA.Clouds.Engine.CloudContexts.Sftp
{
    /// <summary>
    /// A streamed upload writes each part at its offset into one remote file, opened at the start
    /// and closed at the finish, the session staying connected meanwhile; streamed reads go by
    /// token.
    /// </summary>
    public class SftpStreamCloud : SftpBaseCloud, ICloudStreamContext
    {
        private readonly BaseStreamCloudHelper _helper;
        private Stream _writer;

        public SftpStreamCloud(SftpCloudConfig config, ICloudSession<SftpClientBridge> session, ICloudLogger logger)
            : base(config, session, logger)
        {
            _helper = new BaseStreamCloudHelper(response => OnCallback?.Invoke(response), OpenRemoteFile);
        }

        public event Action<CloudResponse> OnCallback;

        public long PartSize => Config.PartLenght;

        public void StartUploadFileProcess(string remoteFileName, bool chunked)
        {
            _helper.StartUploadFileProcess(remoteFileName, chunked);
        }

        private void OpenRemoteFile(string remoteFileName)
        {
            var remoteFile = CompleteName(remoteFileName);
            if (IsFileExists(remoteFile))
            {
                throw new CloudException(string.Format(Resources.File_already_exists, remoteFile));
            }

            Logger.Info(string.Format(Resources.Started_upload_file___0_, remoteFile));
            EnsureConnected();
            _writer = SftpCloud.WithAccessCheck(() => Client.OpenWrite(remoteFile));
        }

        public void UploadPart(byte[] data, long offset)
        {
            if (_writer == null)
            {
                throw new CloudException(Resources.StreamProcess_Multipart_upload_is_not_started_);
            }

            _helper.UploadPart(data, offset);
            _writer.Position = offset;
            _writer.Write(data, 0, data.Length);
        }

        public void FinishUpload()
        {
            _helper.FinishUpload();
            _writer?.Close();
            _writer = null;
            if (!InGroup && Session.IsConnected)
            {
                Session.Disconnect();
            }

            OnCallback?.Invoke(CloudResponse.Closed);
        }

        public int OpenRead(string fileName)
        {
            return OpenToken(CompleteName(fileName));
        }

        public byte[] Read(int token, long offset, int length)
        {
            var remoteFile = TokenFile(token);
            return Session.Execute(() => SftpCloud.WithAccessCheck(() =>
            {
                using (var reader = Client.OpenRead(remoteFile))
                {
                    reader.Seek(offset, SeekOrigin.Begin);
                    return ReadBytes(reader, length);
                }
            }));
        }
    }
}
