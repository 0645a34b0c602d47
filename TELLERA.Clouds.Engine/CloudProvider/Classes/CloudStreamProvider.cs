/*
 * Adapts an ICloudStreamContext to the stream provider interface. It adds a task id to each
 * callback and turns upload failures into an event instead of exceptions. StartUploadFileProcess
 * stores the remote name, cloud name and task id, which later callbacks and error events carry, so
 * it has to run before the Upload and Close commands it labels. Read, folder and part-size calls
 * pass straight through and let exceptions propagate.
 */
using System;

using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Enums;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudProvider.Interfaces;
using TELLERA.Clouds.Engine.Properties;

namespace TELLERA.Clouds.Engine.CloudProvider.Classes
{
    internal class CloudStreamProvider : ICloudStreamProvider
    {
        private readonly ICloudStreamContext _streamCloudContext;
        /// <summary>
        /// Stays at 0 until StartUploadFileProcess sets it; that method's own default is -2.
        /// </summary>
        private int _taskId;
        private string _cloudName;
        private string _remoteFileName;

        public CloudStreamProvider(ICloudStreamContext streamCloud)
        {
            _streamCloudContext = streamCloud;
            // Subscribed once in the constructor, so every callback from the context during this
            // object's lifetime goes through Callback.
            _streamCloudContext.OnCallback += Callback;
        }

        private void ExceptionThrown(Exception ex)
        {
            // If nothing is subscribed the exception is dropped, because the invoke is
            // null-conditional.
            OnExceptionThrown?.Invoke(ex, _taskId);
        }

        private void Callback(CloudResponse cloudResponse)
        {
            // Only Closed adds the success log line; every response, Closed included, is forwarded
            // with the current task id.
            if (cloudResponse == CloudResponse.Closed)
            {
                _streamCloudContext.Logger.Info(string.Format(Resources.StreamCloud_The___0___file_is_uploaded_to_the___1___cloud_successfully_, _remoteFileName, _cloudName));
            }
            OnCallback?.Invoke(cloudResponse, _taskId);
        }

        public event Action<CloudResponse, int> OnCallback;
        public event Action<Exception, int> OnExceptionThrown;

        private void InternalCloudWriterCommandProcessor(CloudWriterCommands cloudWriterCommands, CloudUploadData data)
        {
            switch (cloudWriterCommands)
            {
                case CloudWriterCommands.Upload:
                    // Writes data.Data at data.Offset; the Close branch does not read data at all.
                    _streamCloudContext.UploadPart(data.Data, data.Offset);
                    break;
                case CloudWriterCommands.Close:
                    _streamCloudContext.FinishUpload();
                    break;
                default:
                    // An unknown command throws here, and CloudWriterCommandProcessor turns that
                    // into an OnExceptionThrown event as well.
                    throw new ArgumentOutOfRangeException(nameof(cloudWriterCommands));
            }
        }
        public void CloudWriterCommandProcessor(CloudWriterCommands cloudWriterCommands, CloudUploadData data)
        {
            try
            {
                InternalCloudWriterCommandProcessor(cloudWriterCommands, data);
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so callers learn of a failed command only through
                // OnExceptionThrown.
                ExceptionThrown(ex);
            }
        }

        public void StartUploadFileProcess(string remoteFileName, bool chunked, string cloudName, int taskId = -2)
        {
            // The fields are set before the start call, so an exception from that call is already
            // reported with the new task id.
            _cloudName = cloudName;
            _remoteFileName = remoteFileName;
            _taskId = taskId;
            try
            {
                _streamCloudContext.Logger.Info(string.Format(Resources.StreamCloud_Uploading_the___0___file_to_the___1___cloud_, remoteFileName, cloudName));
                _streamCloudContext.StartUploadFileProcess(remoteFileName, chunked);
            }
            catch (Exception exp)
            {
                ExceptionThrown(exp);
            }
        }

        public void Break()
        {
            _streamCloudContext.Break();
        }

        public int OpenRead(string fileName)
        {
            // The returned int is a token that Read and Close take to identify this open file.
            return _streamCloudContext.OpenRead(fileName);
        }

        public byte[] Read(int token, long offset, int length)
        {
            return _streamCloudContext.Read(token, offset, length);
        }

        public void Close(int token)
        {
            _streamCloudContext.Close(token);
        }


        public void PrepareFolder(string path)
        {
            _streamCloudContext.PrepareFolder(path);
        }

        public bool FolderExists(string path)
        {
            return _streamCloudContext.FolderExists(path);
        }

        public void DeleteFolder(string path)
        {
            _streamCloudContext.DeleteFolder(path);
        }

        public long PartSize => _streamCloudContext.PartSize;
    }
}
