/*
 * Maps a JSON error body whose "error" property holds the nested code and message.
 */
using Newtonsoft.Json;
namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes
{
    public class GoogleCloudServiceError
    {
        [JsonProperty(PropertyName = "error")]
        public InternalError Error { get; set; }
    }
}
