/*
 * JSON model of a Drive file resource as returned by the files endpoint; the folder/file
 * distinction comes only from the MIME type.
 */
using System;
using Newtonsoft.Json;
using TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Enums;

namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes
{
    internal class GoogleDriveCloudItem
    {
        const string FolderMimeType = "application/vnd.google-apps.folder";

        [JsonProperty("id")]

        public string? Id { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        /// <summary>
        /// Private but still filled from JSON, because Newtonsoft honours JsonProperty on
        /// non-public members.
        /// </summary>
        [JsonProperty("mimeType")]
        private string? MimeType { get; set; }

        [JsonProperty("modifiedTime")]
        public DateTime ModifyDate { get; set; }

        [JsonProperty("md5Checksum")]
        public string? Md5 { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("trashed")]
        public bool Trashed { get; set; }

        /// <summary>
        /// Only the Drive folder MIME type yields Folder; every other value, null included, counts
        /// as File.
        /// </summary>
        public GoogleItemType Type => GetItemType();

        private GoogleItemType GetItemType()
        {
            return (MimeType == FolderMimeType) ? GoogleItemType.Folder : GoogleItemType.File;
        }
    }
}
