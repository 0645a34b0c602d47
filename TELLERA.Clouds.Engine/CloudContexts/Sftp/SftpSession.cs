/*
 * Wraps an SSH.NET SftpClient in a session object that builds password-based connection info,
 * including any proxy, from an SftpCloudConfig. Connect and both Execute overloads hand their work
 * to CloudSessionHelper together with the logger and a lambda that reads the shared _break flag,
 * so the helper sees the flag's current value whenever it checks it. UseAttemptShortlist picks
 * which attempt list CloudConsts supplies. No network activity happens in the constructor; the
 * client first connects when Connect is called.
 */
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Enums;
using TELLERA.Clouds.Engine.Core.Helpers;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;
using Renci.SshNet;
using System;
using System.Text;

namespace TELLERA.Clouds.Engine.CloudContexts.Sftp
{
    public class SftpSession : ICloudSession<SftpClientBridge>
    {
        private readonly SftpCloudConfig _config;
        private readonly ICloudLogger _logger;
        /// <summary>
        /// This flag is set only by Break and nothing in this class resets it, so once Break is
        /// called it stays true for the life of the session.
        /// </summary>
        private bool _break;

        public SftpSession(ICloudConfig config, ICloudLogger logger)
        {
            // The "as" cast gives null for any other ICloudConfig type, so passing a wrong config
            // type is reported as ArgumentNullException just like passing null.
            var sftpConfig = config as SftpCloudConfig;
            
            if (sftpConfig == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            _config = sftpConfig;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // The password is turned into UTF-8 bytes here, so a null Password makes
            // Encoding.GetBytes throw while the session is being constructed.
            var connectionInfo = new PasswordConnectionInfo(_config.HostAddress, _config.Port, _config.UserName, Encoding.UTF8.GetBytes(_config.Password), ToProxyTypes(_config.ProxyType), _config.ProxyServer, _config.ProxyPort, _config.ProxyUsername, _config.ProxyPassword);
            var client = new SftpClient(connectionInfo);
            Client = new SftpClientBridge(client);
        }

        /// <summary>
        /// Converts the engine's proxy enum to the SSH.NET one; HttpConnect becomes
        /// ProxyTypes.Http, and any unlisted value throws.
        /// </summary>
        private ProxyTypes ToProxyTypes(CloudProxyType proxyType)
        {
            switch (proxyType)
            {
                case CloudProxyType.None:
                    return ProxyTypes.None;
                case CloudProxyType.Socks4:
                    return ProxyTypes.Socks4;
                case CloudProxyType.Socks5:
                    return ProxyTypes.Socks5;
                case CloudProxyType.HttpConnect:
                    return ProxyTypes.Http;
                default:
                    throw new ArgumentOutOfRangeException(nameof(proxyType));
            }
        }

        #region Implementation of ICloudSession

        public bool Connect()
        {
            _logger.Info(string.Format(Resources.Connect_to, _config));
            // Each attempt calls Connect and then reports success through IsConnected.
            // OnConnectionAttempt is passed to the helper as the callback that raises the
            // ConnectionAttempt event.
            var result = CloudSessionHelper.DoInAttempt(() =>
            {
                Client.Connect();

                return Client.IsConnected;
            }, _logger, () => _break, CloudConsts.GetAttempts(UseAttemptShortlist), OnConnectionAttempt);


            return result;
        }
        public void Disconnect()
        {
            _logger.Info(string.Format(Resources.Disconnect_from, _config));
            Client.Disconnect();
        }

        public bool IsConnected
        {
            get { return Client.IsConnected; }
        }

        public void Execute(Action action, bool useAttempt = false)
        {
            // When useAttempt is false, null is passed in place of an attempt list.
            CloudSessionHelper.ExecuteInSession(action, this, _logger, () => _break, useAttempt ? CloudConsts.GetAttempts(UseAttemptShortlist) : null);
        }

        public T Execute<T>(Func<T> action, bool useAttempt = false)
        {
            return CloudSessionHelper.ExecuteInSession(action, this, _logger, () => _break, useAttempt ? CloudConsts.GetAttempts(UseAttemptShortlist) : null);
        }

        public void Break()
        {
            _break = true;
        }

        /// <summary>
        /// This is read on every Connect or Execute call, so changing it affects the next call.
        /// </summary>
        public bool UseAttemptShortlist { get; set; }

        public SftpClientBridge Client { get; }
        public event Action<Exception> ConnectionAttempt;

        protected void OnConnectionAttempt(Exception obj)
        {
            // The null-conditional call makes this a no-op when nothing has subscribed to
            // ConnectionAttempt.
            ConnectionAttempt?.Invoke(obj);
        }

        #endregion Implementation of ICloudSession
    }
}
