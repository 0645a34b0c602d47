using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Exceptions;
using TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Interfaces;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Helpers;
using TELLERA.Clouds.Engine.Properties;
using TELLERA.OAuthorization.Classes;

namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes
{
    /// <summary>
    /// Sends the request factory's requests with the access token and reads the answers. Folders
    /// are named by path ("/a/b") and mapped to their ids from the root through the folder map.
    /// Drive's JSON errors become GoogleCloudServiceException, other HTTP failures HttpException.
    /// </summary>
    internal class GoogleDriveClient
    {
        private const string FolderMimeType = "application/vnd.google-apps.folder";
        private const int PageSize = 100;
        private const int ResumeIncomplete = 308;

        private readonly IGoogleDriveRequestFactory _factory;
        private readonly Func<string> _accessToken;
        private readonly List<GoogleDriveFolderMapItem> _folders = new List<GoogleDriveFolderMapItem> { new GoogleDriveFolderMapItem("root") };

        public GoogleDriveClient(IGoogleDriveRequestFactory factory, Func<string> accessToken)
        {
            _factory = factory;
            _accessToken = accessToken;
        }

        /// <summary>
        /// A page of the folder's items, newest first, modified before date unless it is default.
        /// </summary>
        public List<GoogleDriveCloudItem> Listing(string path, DateTime date)
        {
            return Send<GoogleDriveCloudItemList>(_factory.GetListingRequest(GetParent(path), PageSize, date)).Items ?? new List<GoogleDriveCloudItem>();
        }

        public IEnumerable<GoogleDriveCloudItem> GetCloudItems(string? parentPath, string name, bool folder)
        {
            return Items(GetParent(parentPath), name, folder);
        }

        public GoogleDriveCloudItem GetCloudItem(string? parentPath, string name, bool folder)
        {
            var items = GetCloudItems(parentPath, name, folder).ToList();
            if (items.Count == 0)
            {
                throw new CloudException(Resources.GoogleDriveClient_GetCloudItem_Item_not_found_);
            }

            if (items.Count > 1)
            {
                throw new CloudException(string.Format(Resources.GoogleDriveClient_GetCloudItem_Unexpected_number_of_items___0_, items.Count));
            }

            return items[0];
        }

        /// <summary>
        /// The folder's id, or null when there is no such folder.
        /// </summary>
        public string? FindFolder(string? path)
        {
            var folder = _folders[0];
            foreach (var name in (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var folderPath = CloudFunx.Join(folder.FolderPath, name, "/");
                var known = _folders.FirstOrDefault(item => item.FolderPath == folderPath);
                if (known == null)
                {
                    var item = Items(folder.Id, name, true).FirstOrDefault();
                    if (item?.Id == null)
                    {
                        return null;
                    }

                    known = new GoogleDriveFolderMapItem(item.Id, name, folderPath, folder.Nesting + 1, folder.FolderPath);
                    _folders.Add(known);
                }

                folder = known;
            }

            return folder.Id;
        }

        public string GetParent(string? path)
        {
            return FindFolder(path) ?? throw new CloudException(Resources.GoogleDriveClient_GetParent_Path_does_not_exist_);
        }

        /// <summary>
        /// Creates an empty file, or a folder, in the parent folder.
        /// </summary>
        public GoogleDriveCloudItem CreateCloudItem(string parentPath, string name, bool folder)
        {
            var body = Metadata(GetParent(parentPath), name, folder);
            var json = Read(GetResponse(_factory.GetCreateItemRequest(body.Length), body));
            var item = JsonConvert.DeserializeObject<GoogleDriveCloudItem>(json);
            return item?.Id != null ? item : throw new CloudException(string.Format(Resources.GoogleDriveClient_CreateCloudItem_Unknown_response___0_, json));
        }

        /// <summary>
        /// Opens a resumable upload of a new file and gives the session's address.
        /// </summary>
        public string StartUploadSession(string parentPath, string name)
        {
            var body = Metadata(GetParent(parentPath), name, false);
            using (var response = GetResponse(_factory.CreateUploadSessionRequest(body.Length), body))
            {
                return response.Headers["Location"] ?? throw new CloudException(Resources.GoogleDriveClient_StartUploadSession_Header__location__does_not_exists);
            }
        }

        public void SimpleUpload(string id, byte[] content)
        {
            GetResponse(_factory.CreateSimpleUploadRequest(id, content.Length), content).Close();
        }

        /// <summary>
        /// Sends the bytes fromBytes to toBytes (exclusive) of the upload; gives null while the
        /// session waits for more, and the file once it is complete.
        /// </summary>
        public GoogleDriveCloudItem? UploadFilePart(long fileSize, long fromBytes, long toBytes, byte[] buffer, string uploadUrl)
        {
            var request = (HttpWebRequest)_factory.CreateUploadFragmentRequest(fileSize, fromBytes, toBytes, uploadUrl);
            request.AllowAutoRedirect = false;
            var response = GetResponse(request, buffer);
            if ((int)response.StatusCode == ResumeIncomplete)
            {
                response.Close();
                return null;
            }

            var json = Read(response);
            var item = JsonConvert.DeserializeObject<GoogleDriveCloudItem>(json);
            return item?.Id != null ? item : throw new CloudException(string.Format(Resources.GoogleDriveClient_UploadFilePart_File_content_has_been_transferred__but_the_file_is_not_created__Json___0_, json));
        }

        /// <summary>
        /// The bytes fromBytes to toBytes (inclusive) of a file, as a stream the caller closes.
        /// </summary>
        public Stream DownloadFilePart(string id, long fromBytes, long toBytes)
        {
            return GetResponse(_factory.CreateDownloadFilePartRequest(id, fromBytes, toBytes)).GetResponseStream();
        }

        public void Delete(string id)
        {
            GetResponse(_factory.CreateDeleteItemRequest(id)).Close();
            var deleted = _folders.FirstOrDefault(item => item.Id == id);
            if (deleted != null)
            {
                _folders.RemoveAll(item => item.FolderPath == deleted.FolderPath || item.FolderPath.StartsWith(deleted.FolderPath + "/"));
            }
        }

        private IEnumerable<GoogleDriveCloudItem> Items(string parentId, string name, bool folder)
        {
            return Send<GoogleDriveCloudItemList>(_factory.CreateGetCloudItemRequest(parentId, name, folder)).Items ?? new List<GoogleDriveCloudItem>();
        }

        private static byte[] Metadata(string parentId, string name, bool folder)
        {
            var metadata = new NameValueCollection { { "name", name }, { "parents", "[\"" + parentId + "\"]" } };
            if (folder)
            {
                metadata.Add("mimeType", FolderMimeType);
            }

            return Encoding.UTF8.GetBytes(CloudRequestsHelper.CollectionToJsonString(metadata));
        }

        private T Send<T>(WebRequest request) where T : new()
        {
            return JsonConvert.DeserializeObject<T>(Read(GetResponse(request))) ?? new T();
        }

        private HttpWebResponse GetResponse(WebRequest request, byte[]? body = null)
        {
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + _accessToken();
            if (body != null)
            {
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, (int)request.ContentLength);
                }
            }

            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                if ((int)response.StatusCode == ResumeIncomplete)
                {
                    return response;
                }

                var text = Read(response);
                GoogleCloudServiceError? error = null;
                try
                {
                    error = JsonConvert.DeserializeObject<GoogleCloudServiceError>(text);
                }
                catch (JsonException)
                {
                }

                if (error?.Error != null)
                {
                    throw new GoogleCloudServiceException(error);
                }

                throw new HttpException(response, text);
            }
        }

        private static string Read(WebResponse response)
        {
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
