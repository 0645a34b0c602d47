using System;
using System.Collections.Generic;
using TELLERA.Clouds.Engine.Core.Classes;

namespace TELLERA.Clouds.Engine.CloudProvider.Interfaces
{
    public interface ICloudProvider
    {
        bool BeginGroup();

        void EndGroup();

        bool InGroup { get; }

        event Action<int> Progress;

        List<CloudItemInfo> List(string remotePath = null, bool recursive = false);

        List<string> Download(string remoteFileName, string localPath, bool withDependentFiles);

        List<string> Upload(IList<string> localFiles, string remotePath = null);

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

    public interface IContainerableCloudProvider : ICloudProvider
    {
        List<string> GetContainerList();
    }
}
