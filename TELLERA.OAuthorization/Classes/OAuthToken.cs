using Newtonsoft.Json;

namespace TELLERA.OAuthorization.Classes
{
    public class OAuthToken
    {
        [JsonProperty(PropertyName="access_token")]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "expires_in")]
        public int Expires { get; set; }

        [JsonProperty(PropertyName = "token_type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }
    }
}
