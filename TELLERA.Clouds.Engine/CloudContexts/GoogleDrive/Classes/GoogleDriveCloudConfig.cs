/*
 * Settings for the Google Drive context: the default remote folder used when a listing gets no
 * path, the OAuth refresh token, and optional proxy details.
 */
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes
{
    public class GoogleDriveCloudConfig : ICloudConfig
    {
        public string? Path { get; set; }

        public string? RefreshToken { get; set; }

        public bool UseProxy { get; set; }

        public string? ProxyServer { get; set; }

        public int ProxyPort { get; set; }

        public string? ProxyUsername { get; set; }

        public string? ProxyPassword { get; set; }
    }
}
