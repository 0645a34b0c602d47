using System;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.Core.Helpers;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;

namespace TELLERA.Clouds.Engine.Core.Classes
{
    /// <summary>
    /// A session over one client, after SftpSession: connects with attempts, runs actions in the
    /// session, and stops its attempts once Break is called.
    /// </summary>
    public abstract class CloudSession<T> : ICloudSession<T>
    {
        private readonly ICloudConfig _config;
        private readonly ICloudLogger _logger;
        private bool _break;

        protected CloudSession(ICloudConfig config, ICloudLogger logger)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected abstract void ConnectClient();

        protected abstract void DisconnectClient();

        public abstract bool IsConnected { get; }

        public T Client { get; protected set; }

        public bool UseAttemptShortlist { get; set; }

        public event Action<Exception> ConnectionAttempt;

        public bool Connect()
        {
            _logger.Info(string.Format(Resources.Connect_to, _config));
            return CloudSessionHelper.DoInAttempt(() =>
            {
                ConnectClient();
                return IsConnected;
            }, _logger, () => _break, CloudConsts.GetAttempts(UseAttemptShortlist), exception => ConnectionAttempt?.Invoke(exception));
        }

        public void Disconnect()
        {
            _logger.Info(string.Format(Resources.Disconnect_from, _config));
            DisconnectClient();
        }

        public void Execute(Action action, bool useAttempt = false)
        {
            CloudSessionHelper.ExecuteInSession(action, this, _logger, () => _break, useAttempt ? CloudConsts.GetAttempts(UseAttemptShortlist) : null);
        }

        public TResult Execute<TResult>(Func<TResult> action, bool useAttempt = false)
        {
            return CloudSessionHelper.ExecuteInSession(action, this, _logger, () => _break, useAttempt ? CloudConsts.GetAttempts(UseAttemptShortlist) : null);
        }

        public void Break()
        {
            _break = true;
        }
    }
}
