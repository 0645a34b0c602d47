using System;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.Core.Enums;

namespace TELLERA.Clouds.Engine.CloudContexts.Ftp.Classes
{
    /// <summary>
    /// Settings for an FTP server reached by user and password, optionally through a proxy; the
    /// path separator is always "/".
    /// </summary>
    public class FtpCloudConfig : ICloudConfig
    {
        public FtpCloudConfig()
        {
            Port = 21;
            PartLength = 10485760;
            RemotePath = "";
        }

        public int PartLength { get; set; }

        public string HostAddress { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string RemotePath { get; set; }

        public string ProxyServer { get; set; }

        public int ProxyPort { get; set; }

        public string ProxyUsername { get; set; }

        public string ProxyPassword { get; set; }

        public CloudProxyType ProxyType { get; set; }

        public string Separator => "/";

        /// <summary>
        /// A description for the log, with the passwords hidden.
        /// </summary>
        public override string ToString()
        {
            var uriBuilder = new UriBuilder("ftp", HostAddress, Port, RemotePath)
            {
                UserName = UserName,
                Password = string.IsNullOrEmpty(Password) ? "" : "******"
            };
            var proxy = ProxyType == CloudProxyType.None ? "none" : $"{ProxyType} {ProxyUsername}@{ProxyServer}:{ProxyPort}";
            return $"FTP:{uriBuilder}  Proxy: {proxy}";
        }
    }
}
