/*
 * Holds the connection, credential and proxy settings for an SFTP target, along with fixed values
 * such as the "/" path separator and a part length of 10485760 bytes. The constructor fills in
 * defaults: port 22, TimeoutInSec 60000, and an empty remote path. ToString renders the settings
 * as a one-line description in which any non-empty password is masked.
 */
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.Core.Enums;
using System;
using System.Text;

namespace TELLERA.Clouds.Engine.CloudContexts.Sftp
{
    public class SftpCloudConfig : ICloudConfig
    {
        #region ctor

        public SftpCloudConfig()
        {
            Port = 22;
            TimeoutInSec = 60000;
            // 10485760 is 10 * 1024 * 1024 bytes, which is 10 MB. PartLenght has only a getter, so
            // this constructor is the only place it is ever set.
            PartLenght = 10485760;
            RemotePath = "";
        }

        #endregion ctor

        #region Properties

        public int PartLenght { get; }//10mb

        public string HostAddress { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string RemotePath { get; set; }

        public int TimeoutInSec { get; set; }

        public string ProxyServer { get; set; }

        public int ProxyPort { get; set; }

        public string ProxyUsername { get; set; }

        public string ProxyPassword { get; set; }

        public CloudProxyType ProxyType { get; set; }

        /// <summary>
        /// Always "/", whatever host is configured.
        /// </summary>
        public string Separator
        {
            get { return "/"; }
        }

        #endregion Properties

        #region Overrides of Object

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("SFTP(SSH):");

            // UriBuilder parses HostAddress, then Port, UserName, Path and Scheme override its
            // parts. A non-empty password is printed only as "******", so the real value never
            // appears in the text; a null or empty password gives no mask at all.
            var uriBuilder = new UriBuilder(this.HostAddress)
            {
                Port = this.Port,
                UserName = this.UserName,
                Password = string.IsNullOrEmpty(this.Password) ? "" : "******",
                Path = this.RemotePath,
                Scheme = "sftp"
            };

            sb.Append(uriBuilder);
            // The output is "SFTP(SSH):", then the server URI, then a space, then the proxy part,
            // which itself begins with a space.
            sb.Append(" ");

            // With no proxy the proxy fields are ignored entirely and only "Proxy: none" is
            // written.
            if (this.ProxyType == CloudProxyType.None)
            {
                sb.Append(" Proxy: none");
            }
            else
            {
                var proxyBuilder = new UriBuilder
                {
                    Host = this.ProxyServer,
                    Port = this.ProxyPort,
                    UserName = this.ProxyUsername,
                    Password = string.IsNullOrEmpty(this.ProxyPassword) ? "" : "*****"
                };
                // The scheme names the proxy kind in the printed URI, and HttpConnect is shown as
                // "http". Any enum value not listed throws ArgumentOutOfRangeException, so
                // ToString fails for such a config instead of printing it.
                switch (this.ProxyType)
                {
                    case CloudProxyType.None:
                        proxyBuilder.Scheme = "none";
                        break;
                    case CloudProxyType.Socks4:
                        proxyBuilder.Scheme = "socks4";
                        break;
                    case CloudProxyType.Socks5:
                        proxyBuilder.Scheme = "socks5";
                        break;
                    case CloudProxyType.HttpConnect:
                        proxyBuilder.Scheme = "http";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                sb.Append(String.Format(" Proxy: {0}", proxyBuilder));
            }

            return sb.ToString();
        }

        #endregion Overrides of Object
    }
}
