using System;
using TELLERA.Clouds.Engine.Core.Enums;
using TELLERA.Clouds.Engine.Core.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces
{
    /// <summary>
    /// A streamed upload in parts, and a streamed read by token, on one storage type.
    /// </summary>
    public interface ICloudStreamContext
    {
        event Action<CloudResponse> OnCallback;

        ICloudLogger Logger { get; }

        void StartUploadFileProcess(string remoteFileName, bool chunked);

        void UploadPart(byte[] data, long offset);

        void FinishUpload();

        void Break();

        int OpenRead(string fileName);

        byte[] Read(int token, long offset, int length);

        void Close(int token);

        void PrepareFolder(string path);

        bool FolderExists(string path);

        void DeleteFolder(string path);

        long PartSize { get; }
    }
}
