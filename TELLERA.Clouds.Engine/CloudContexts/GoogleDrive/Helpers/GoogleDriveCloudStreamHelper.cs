/*
 * Keeps a private copy of the most recent chunk passed to a Google Drive stream upload and exposes
 * it along with a fixed 256 KB last-part size. The copy is dropped whenever a new file upload
 * starts, so it only ever refers to the current file.
 */
using TELLERA.Clouds.Engine.Core.Enums;
using TELLERA.Clouds.Engine.Core.Helpers;
using System;

namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Helpers
{
    internal class GoogleDriveCloudStreamHelper:BaseStreamCloudHelper
    {
        private byte[] _lastLoadedPart;

        private const long LastPartSizeConst = 256 * 1024; //256kb

        public GoogleDriveCloudStreamHelper(Action<CloudResponse> callbackAction, Action<string> streamProcess) : base(callbackAction, streamProcess)
        {
        }

        public override void UploadPart(byte[] data, long offset)
        {
            // The bytes are copied rather than referenced, so the stored part stays the same even
            // if the caller later overwrites or reuses the data array.
            _lastLoadedPart = new byte[data.Length];
            data.CopyTo(_lastLoadedPart, 0);

            base.UploadPart(data, offset);
        }

        public override void StartUploadFileProcess(string fileName, bool chunked)
        {
            // Clearing the stored part before the base start call means LastLoadedPart is null
            // until the new file's first part arrives.
            _lastLoadedPart = null;
            base.StartUploadFileProcess(fileName, chunked);
        }

        public long LastPartSize => LastPartSizeConst;

        public byte[] LastLoadedPart => _lastLoadedPart;
    }
}
