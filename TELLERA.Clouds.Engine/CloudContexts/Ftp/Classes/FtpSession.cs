using System;
using System.Net;
using FluentFTP;
using FluentFTP.Proxy.SyncProxy;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Enums;
using TELLERA.Clouds.Engine.Core.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Ftp.Classes
{
    /// <summary>
    /// Wraps one FTP client built from the config at construction, through the config's proxy.
    /// </summary>
    public class FtpSession : CloudSession<FtpClient>
    {
        public FtpSession(ICloudConfig config, ICloudLogger logger)
            : base(config, logger)
        {
            var ftpConfig = config as FtpCloudConfig ?? throw new ArgumentNullException(nameof(config));
            var profile = new FtpProxyProfile
            {
                ProxyHost = ftpConfig.ProxyServer,
                ProxyPort = ftpConfig.ProxyPort,
                ProxyCredentials = new NetworkCredential(ftpConfig.ProxyUsername, ftpConfig.ProxyPassword),
                FtpHost = ftpConfig.HostAddress,
                FtpPort = ftpConfig.Port,
                FtpCredentials = new NetworkCredential(ftpConfig.UserName, ftpConfig.Password)
            };
            switch (ftpConfig.ProxyType)
            {
                case CloudProxyType.None:
                    Client = new FtpClient(ftpConfig.HostAddress, ftpConfig.UserName, ftpConfig.Password, ftpConfig.Port);
                    break;
                case CloudProxyType.Socks4:
                    Client = new FtpClientSocks4Proxy(profile);
                    break;
                case CloudProxyType.Socks5:
                    Client = new FtpClientSocks5Proxy(profile);
                    break;
                case CloudProxyType.HttpConnect:
                    Client = new FtpClientHttp11Proxy(profile);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(config));
            }
        }

        public override bool IsConnected => Client.IsConnected;

        protected override void ConnectClient()
        {
            Client.Connect();
        }

        protected override void DisconnectClient()
        {
            Client.Disconnect();
        }
    }
}
