/*
 * Builds the HttpWebRequest objects for Drive v3 calls: listing, creating items, resumable and
 * simple uploads, lookup by name, deletion and ranged download. Every request gets the proxy
 * passed to the constructor. URLs are built from ApiUrl plus the files path, and query filters use
 * the Drive search syntax. The factory only configures requests; bodies are written and responses
 * read elsewhere.
 */
using System;
using System.Net;
using TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Interfaces;
using TELLERA.Clouds.Engine.Core.Helpers;

namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes
{
    internal class GoogleDriveRequestFactory : IGoogleDriveRequestFactory
    {
        /// <summary>
        /// HTTP method names set on the requests below.
        /// </summary>
        private const string Get = "GET";
        private const string Post = "POST";
        private const string Delete = "DELETE";
        private const string Put = "PUT";
        private const string Patch = "PATCH";
        private const string JsonUtf8Content = "application/json; charset=UTF-8";

        private readonly WebProxy? _proxy;
        // GOOGLE_API_URL, when set, names another address of the API.
        private static readonly string ApiUrl = Environment.GetEnvironmentVariable("GOOGLE_API_URL") ?? "https://www.googleapis.com";
        private const string FilesUrl = "/drive/v3/files";
        private static readonly string ApiFilesUrl = ApiUrl + FilesUrl;
        private const string Upload = "upload";
        /// <summary>
        /// Query fragments for the Drive search syntax; the {0} placeholders take a parent id, a
        /// name or a page size.
        /// </summary>
        private const string ParentFilter = "'{0}' in parents";
        private const string TitleFilter = "name='{0}'";
        private const string FolderFilter = "mimeType = 'application/vnd.google-apps.folder'";
        private const string FilesFilter = "mimeType != 'application/vnd.google-apps.folder'";
        private const string ResumableUploadParam = "uploadType=resumable";
        private const string SimpleUploadParam = "uploadType=media";
        private const string LimitRecords = "count={0}";
        private const string OrderByDateFilter = "orderBy=modifiedTime desc";
        /// <summary>
        /// Limits response fields to those GoogleDriveCloudItem maps, including the md5Checksum
        /// used for verification.
        /// </summary>
        private const string FilesExtraFields = "fields=files(id,name,mimeType,modifiedTime,md5Checksum,trashed,size)";
        private const string Untrashed = "trashed=false";

        private const string AltMedia = "alt=media";

        public GoogleDriveRequestFactory(WebProxy? proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// Lists the untrashed children of parent, newest first, limit per page. A non-default date
        /// adds modifiedTime&lt;date in round-trip ("O") format, so the next page begins strictly
        /// after the previous page's oldest item.
        /// </summary>
        public WebRequest GetListingRequest(string? parent, int limit, DateTime date = new DateTime())
        {
            var selectedList = "q=" + string.Format(ParentFilter, parent) +
                               (date != new DateTime() ? $" and modifiedTime<'{date:O}'" : string.Empty)
                               + $" and {Untrashed}";

            var listingRequest = WebRequest.Create(Uri.EscapeUriString(
                ApiFilesUrl + "?" + selectedList + "&" + FilesExtraFields + "&" + string.Format(LimitRecords, limit) +
                "&" + OrderByDateFilter));
            listingRequest.Method = Get;
            listingRequest.Proxy = _proxy;
            listingRequest.ContentLength = 0;
            return listingRequest;
        }

        /// <summary>
        /// POST to the files endpoint with a JSON body of contentLength bytes, which the caller
        /// writes.
        /// </summary>
        public WebRequest GetCreateItemRequest(int contentLength)
        {
            var createFolderRequest = WebRequest.Create(Uri.EscapeUriString(ApiFilesUrl));
            createFolderRequest.Method = Post;
            createFolderRequest.Proxy = _proxy;
            createFolderRequest.ContentLength = contentLength;
            createFolderRequest.ContentType = JsonUtf8Content;
            return createFolderRequest;
        }

        /// <summary>
        /// POST to the upload host path with uploadType=resumable; the caller writes the JSON
        /// metadata, and the response is expected to carry the session URL used for the chunks.
        /// </summary>
        public WebRequest CreateUploadSessionRequest(int contentLength)
        {
            var relativeUrl =
                CloudRequestsHelper.JoinUrl(Upload, FilesUrl);

            var uploadSessionRequest =
                WebRequest.Create(Uri.EscapeUriString(CloudRequestsHelper.JoinUrl(ApiUrl, relativeUrl) + "?" +
                                                      ResumableUploadParam));
            uploadSessionRequest.Method = Post;
            uploadSessionRequest.Proxy = _proxy;
            uploadSessionRequest.ContentLength = contentLength;
            uploadSessionRequest.ContentType = JsonUtf8Content;
            return uploadSessionRequest;
        }

        /// <summary>
        /// toBytes is exclusive, while the header end is inclusive: sending bytes 0 to 1024 of a
        /// 5000-byte file gives "bytes 0-1023/5000". A fileSize of -1 gives "*" for an unknown
        /// total.
        /// </summary>
        public WebRequest CreateUploadFragmentRequest(long fileSize, long fromBytes, long toBytes, string uploadUrl)
        {
            // The session URL is used exactly as received, without escaping.
            var uploadRequest = WebRequest.Create(uploadUrl);
            uploadRequest.Method = Put;
            uploadRequest.ContentLength = toBytes - fromBytes;
            uploadRequest.Proxy = _proxy;
            uploadRequest.Headers.Add("Content-Range",
                $"bytes {fromBytes}-{toBytes - 1}/{(fileSize == -1 ? "*" : fileSize.ToString())}");
            return uploadRequest;
        }

        /// <summary>
        /// PATCH with uploadType=media replaces the content of an existing file id with the raw
        /// body bytes.
        /// </summary>
        public WebRequest CreateSimpleUploadRequest(string fileId, long contentLength)
        {
            var selfUrl = CloudRequestsHelper.JoinUrl(
                CloudRequestsHelper.JoinUrl(Upload, FilesUrl),
                fileId);
            var simpleUploadRequest =
                WebRequest.Create(Uri.EscapeUriString(CloudRequestsHelper.JoinUrl(ApiUrl, selfUrl) + "?" +
                                                      SimpleUploadParam));
            simpleUploadRequest.Method = Patch;
            simpleUploadRequest.Proxy = _proxy;
            simpleUploadRequest.ContentLength = contentLength;
            return simpleUploadRequest;
        }

        /// <summary>
        /// Looks up items named itemName inside parentId, limited to folders or to non-folders
        /// according to the flag.
        /// </summary>
        public WebRequest CreateGetCloudItemRequest(string parentId, string itemName, bool folder)
        {
            // Backslashes are doubled before quotes are escaped so that the added backslashes are
            // not doubled again; a name like it's becomes it\'s inside the quoted filter.
            var escapedName = itemName?.Replace("\\", "\\\\").Replace("'", "\\'");
            // The query is escaped as one value, so "&", "+" and "#" in the name stay in it.
            var getItemRequest =
                WebRequest.Create(ApiFilesUrl + "?&q=" + Uri.EscapeDataString(string.Format(ParentFilter, parentId) +
                                                      " and " + (folder ? FolderFilter : FilesFilter) + " and " +
                                                      string.Format(TitleFilter, escapedName)) + "&" +
                                                      FilesExtraFields);
            getItemRequest.Method = Get;
            getItemRequest.Proxy = _proxy;
            getItemRequest.ContentLength = 0;
            return getItemRequest;
        }


        /// <summary>
        /// DELETE on files/{id} removes the item outright, without moving it to the trash.
        /// </summary>
        public WebRequest CreateDeleteItemRequest(string itemId)
        {
            var deleteItemRequest = WebRequest.Create(Uri.EscapeUriString(
                CloudRequestsHelper.JoinUrl(
                    ApiFilesUrl,
                    itemId)));
            deleteItemRequest.Method = Delete;
            deleteItemRequest.Proxy = _proxy;
            deleteItemRequest.ContentLength = 0;
            return deleteItemRequest;
        }

        /// <summary>
        /// AddRange sends an inclusive Range header, so from 0 to 99 asks for 100 bytes. The cast
        /// holds because ApiUrl produces an HTTP or HTTPS request.
        /// </summary>
        public WebRequest CreateDownloadFilePartRequest(string id, long fromBytes, long toBytes)
        {
            var downloadRequest = CreateDownloadFileRequest(id);
            ((HttpWebRequest) downloadRequest).AddRange(fromBytes, toBytes);

            return downloadRequest;
        }

        /// <summary>
        /// alt=media returns the file content instead of its JSON metadata.
        /// </summary>
        public WebRequest CreateDownloadFileRequest(string id)
        {
            var downloadRequest = WebRequest.Create(Uri.EscapeUriString(
                CloudRequestsHelper.JoinUrl(ApiFilesUrl, id) + "?" + AltMedia));
            downloadRequest.Method = Get;
            downloadRequest.Proxy = _proxy;
            downloadRequest.ContentLength = 0;
            return downloadRequest;
        }
    }
}
