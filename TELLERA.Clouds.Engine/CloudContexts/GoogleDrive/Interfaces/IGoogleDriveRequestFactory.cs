using System;
using System.Net;

namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Interfaces
{
    /// <summary>
    /// Builds each request of the Drive API v3 that the Drive client sends.
    /// </summary>
    internal interface IGoogleDriveRequestFactory
    {
        WebRequest GetListingRequest(string? parent, int limit, DateTime date = new DateTime());

        WebRequest GetCreateItemRequest(int contentLength);

        WebRequest CreateUploadSessionRequest(int contentLength);

        WebRequest CreateUploadFragmentRequest(long fileSize, long fromBytes, long toBytes, string uploadUrl);

        WebRequest CreateSimpleUploadRequest(string fileId, long contentLength);

        WebRequest CreateGetCloudItemRequest(string parentId, string itemName, bool folder);

        WebRequest CreateDeleteItemRequest(string itemId);

        WebRequest CreateDownloadFilePartRequest(string id, long fromBytes, long toBytes);

        WebRequest CreateDownloadFileRequest(string id);
    }
}
