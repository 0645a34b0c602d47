/*
 * JSON wrapper for the "files" array of a Drive file listing response.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes
{
    internal class GoogleDriveCloudItemList
    {
        [JsonProperty("files")]
        public List<GoogleDriveCloudItem>? Items { get; set; }
    }
}
