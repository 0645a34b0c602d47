/*
 * Holds the numeric code and text read from the "code" and "message" JSON properties.
 */
using Newtonsoft.Json;
namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes
{
    public class InternalError
    {
        [JsonProperty(PropertyName = "code")]
        public int Code { get; set; }
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }
}
