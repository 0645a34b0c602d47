using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Dropbox.Classes
{
    /// <summary>
    /// Settings for the connection, after GoogleDriveCloudConfig: the folder, the refresh token
    /// that signs in, and the proxy fields as plain values.
    /// </summary>
    public class DropboxCloudConfig : ICloudConfig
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
