using System;
using System.Collections.Generic;
using TELLERA.Clouds.Engine.CloudContexts.Common.Classes;
using TELLERA.Clouds.Engine.CloudProvider.Enums;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces
{
    /// <summary>
    /// The file operations of one storage type, which CloudProvider runs.
    /// </summary>
    public interface ICloudContext
    {
        /// <summary>
        /// Raised by Test to have the provider upload and download a test file.
        /// </summary>
        event Action<CloudTestEventArgs> TestUpload;

        event Action<CloudTestEventArgs> TestDownload;

        bool BeginGroup();

        void EndGroup();

        bool InGroup { get; }

        List<CloudItemInfo> List(string remotePath = null, bool recursive = false);

        void BeforeExecution(CloudOperations operation);

        void AfterExecution(CloudOperations operation);

        void UploadSingleFile(string fileName, string remotePath, ICloudProgressCalculator progress);

        void DownloadSingleFile(CloudItemInfo fileInfo, string localPath, ICloudProgressCalculator progress);

        bool FileExists(string fileName);

        void PrepareFolder(string path);

        bool FolderExists(string path);

        void DeleteFolder(string path);

        void Break();

        CloudTestResult Test();

        void Delete(IEnumerable<string> files);

        byte[] ReadBytesFromFile(CloudItemInfo fileInfo, long offset, int length);

        byte[] ReadBytesFromFile(string remoteFileName, long offset, int length);
    }

    /// <summary>
    /// A storage whose files live in containers that can be listed.
    /// </summary>
    public interface IContainerableCloudContext : ICloudContext
    {
        List<string> GetContainerList();
    }
}
