/*
 * Tracks the state of one file upload. StartUploadFileProcess resets every field, reports Started
 * through the callback and then hands the file name to the stream action. Each UploadPart keeps
 * the latest chunk and its offset and adds to a running byte total, until FinishUpload sets
 * Finished. Only StartUploadFileProcess clears this state, so it must run before the parts of each
 * new file.
 */
using System;
using TELLERA.Clouds.Engine.Core.Enums;

namespace TELLERA.Clouds.Engine.Core.Helpers
{
    internal class BaseStreamCloudHelper
    {
        private readonly Action<CloudResponse> _callbackAction;
        private readonly Action<string> _streamProcess;

        public bool Finished { get; private set; }

        public long Offset { get; private set; }

        public byte[] Buffer { get; set; }

        public long CountOfReceivedBytes { get; private set; }

        public bool Chunked { get; private set; }

        public BaseStreamCloudHelper(Action<CloudResponse> callbackAction, Action<String> streamProcess)
        {
            // Both delegates are required because StartUploadFileProcess invokes them without a
            // null check.
            _callbackAction = callbackAction ?? throw new ArgumentNullException(nameof(callbackAction));
            _streamProcess = streamProcess ?? throw new ArgumentNullException(nameof(streamProcess));
        }

        /// <summary>
        /// Finish upload
        /// </summary>
        public void FinishUpload()
        {
            Finished = true;
        }

        /// <summary>
        /// Upload data
        /// </summary>
        public virtual void UploadPart(byte[] data, long offset)
        {
            Offset = offset;
            Buffer = data;
            // The total builds up across parts while Buffer holds only the latest one, e.g. parts
            // of 4096 and 1000 bytes leave 5096 here.
            CountOfReceivedBytes += data.Length;
        }

        /// <summary>
        /// Start upload file process
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="chunked">[true] - chunked transfer process<para>[false] - transfer in one step</para></param>
        public virtual void StartUploadFileProcess(string fileName, bool chunked)
        {
            Finished = false;
            Offset = 0;
            Buffer = null;
            CountOfReceivedBytes = 0;
            Chunked = chunked;
            _callbackAction.Invoke(CloudResponse.Started);
            _streamProcess.Invoke(fileName);
        }
    }
}
