using System;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Enums;

namespace TELLERA.Clouds.Engine.CloudProvider.Interfaces
{
    /// <summary>
    /// A streamed upload and a streamed read; the events carry the task id of the upload.
    /// </summary>
    public interface ICloudStreamProvider
    {
        event Action<CloudResponse, int> OnCallback;

        event Action<Exception, int> OnExceptionThrown;

        void CloudWriterCommandProcessor(CloudWriterCommands cloudWriterCommands, CloudUploadData data);

        void StartUploadFileProcess(string remoteFileName, bool chunked, string cloudName, int taskId = -2);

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
