using System;
using System.Net;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;
using TELLERA.OAuthorization.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Common.Classes
{
    /// <summary>
    /// A context signed in with OAuth 2.0: the access token comes from the config's refresh token
    /// on first use, and is renewed when it expires while the refresh timer runs.
    /// </summary>
    public abstract class OAuthCloudBase : CloudBase
    {
        private readonly IOAuthorization2Client _authorization;
        private readonly string _refreshToken;
        private string? _accessToken;
        private bool _refreshTimerStarted;

        protected OAuthCloudBase(ICloudLogger logger, IOAuthorization2Client authorization, string refreshToken)
            : base(logger)
        {
            _authorization = authorization;
            _refreshToken = refreshToken;
            _authorization.AccessTokenExpiredEvent += RenewAccessToken;
        }

        protected string AccessToken => _accessToken ??= RefreshAccessToken();

        protected static WebProxy? CreateProxy(bool useProxy, string? server, int port, string? userName, string? password)
        {
            return useProxy ? new WebProxy(server, port) { Credentials = new NetworkCredential(userName, password) } : null;
        }

        private string RefreshAccessToken()
        {
            var accessToken = _authorization.RefreshAccessToken(_refreshToken);
            return string.IsNullOrEmpty(accessToken) ? throw new CloudException(Resources.Access_token_is_empty_) : accessToken;
        }

        private void RenewAccessToken()
        {
            try
            {
                Logger.Info(Resources.Access_token_needs_to_be_renewed);
                _accessToken = RefreshAccessToken();
                Logger.Info(Resources.Access_token_has_been_renewed_successfully);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Signs in first, so the timer runs to the expiry of this access token.
        /// </summary>
        protected void StartRefreshTimer()
        {
            _ = AccessToken;
            _authorization.StartRefreshTimer();
            _refreshTimerStarted = true;
        }

        protected void StopRefreshTimer()
        {
            if (_refreshTimerStarted)
            {
                _authorization.StopRefreshTimer();
                _refreshTimerStarted = false;
            }
        }
    }
}
