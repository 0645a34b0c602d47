using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using System.Collections.Specialized;
using TELLERA.OAuthorization.Interfaces;

namespace TELLERA.OAuthorization.Classes
{
    public abstract class OAuthorization2Client : IOAuthorization2Client
    {
        private Timer _accessTokenExpirationTimer;

        protected IOAuthorizationCredentials Credentials;
        private const string Post = "POST";
        private int _expires = 3600;

        protected OAuthorization2Client(IWebProxy proxy, string redirectUrl = "")
        {
            Proxy = proxy;

	        CodeReceiver = new LocalServerCodeReceiver(redirectUrl);
	        RedirectUri = CodeReceiver.RedirectUri;
        }

        public void StartRefreshTimer()
        {
            _accessTokenExpirationTimer = new Timer(AccessTokenExpirationAction);
            StartAccessTokenExpirationTimer(_expires);
        }

        public void StopRefreshTimer()
        {
            _accessTokenExpirationTimer.Dispose();
        }

        /// <summary>
		/// Gets authorization code associated with the OAuth 2.0 client.
		/// </summary>
		/// <returns>Authorization code.</returns>
		public string GetAuthorizationCode(CancellationToken cancellationToken)
        {
	        var scopeUrl = Uri.EscapeUriString(AuthorizationUrl + "?" + GetAuthorizationCodeParameters);

	        try
	        {
		        return CodeReceiver.ReceiveCode(scopeUrl, cancellationToken).Result;
	        }
	        catch (WebException ex)
	        {
		        var response = (HttpWebResponse)ex.Response;
		        if (response == null)
		        {
			        throw;
		        }

		        throw BuildException(response);
	        }
	        catch (AggregateException ex)
	        {
				var sb = new StringBuilder();
				foreach (var t in ex.Flatten().InnerExceptions)
				{
					sb.AppendLine(t.Message);
				}

				throw new Exception(sb.ToString());
	        }
        }

        /// <summary>
        /// Gets OAuth 2.0 application authentication token use the authorization code.
        /// </summary>
        /// <param name="code">Authorization code.</param>
        /// <returns>OAuth 2.0 application authentication token.</returns>
        public OAuthToken GetAutorizationToken(string code)
        {
	        var client = new WebClient {Proxy = Proxy};

	        try
	        {
				var responseInBytes = client.UploadValues(TokenUrl, Post, GetAuthorizationTokenParametersCollection(code));
		        return JsonConvert.DeserializeObject<OAuthToken>(Encoding.UTF8.GetString(responseInBytes));
			}
			catch (WebException ex)
			{
				var response = (HttpWebResponse)ex.Response;
				if (response == null)
				{
					throw;
				}

				throw BuildException(response);
			}
        }

        /// <summary>
        /// Refresh OAuth 2.0 application authentication token use the refresh token.
        /// </summary>
        /// <param name="refreshToken">Refresh token.</param>
        /// <returns>OAuth 2.0 application authentication token.</returns>
        public string RefreshAccessToken(string refreshToken)
        {
			var client = new WebClient { Proxy = Proxy };

			try
			{
				var responseInBytes = client.UploadValues(TokenUrl, Post, GetRefreshTokenParametersCollection(refreshToken));
				var token = JsonConvert.DeserializeObject<OAuthToken>(Encoding.UTF8.GetString(responseInBytes));
				_expires = token.Expires;
				return token.AccessToken;
			}
			catch (WebException ex)
			{
				var response = (HttpWebResponse)ex.Response;
				if (response == null)
				{
					throw;
				}

				throw BuildException(response);
			}
        }

        public event Action AccessTokenExpiredEvent;

        protected IWebProxy Proxy { get; }
        protected LocalServerCodeReceiver CodeReceiver { get; }
        protected string RedirectUri { get; }

        protected abstract string GetAuthorizationCodeParameters { get; }
        protected abstract string AuthorizationUrl { get; }
        protected abstract string TokenUrl { get; }

        private NameValueCollection GetAuthorizationTokenParametersCollection(string code)
        {
	        return new NameValueCollection
	        {
		        {"code", code},
		        {"client_id", Encoding.UTF8.GetString(Credentials.Id)},
		        {"client_secret", Encoding.UTF8.GetString(Credentials.Secret)},
		        {"redirect_uri", RedirectUri},
		        {"grant_type", "authorization_code"}
	        };
        }

        private NameValueCollection GetRefreshTokenParametersCollection(string refreshToken)
        {
	        return new NameValueCollection
	        {
		        {"refresh_token", refreshToken},
		        {"client_id", Encoding.UTF8.GetString(Credentials.Id)},
		        {"client_secret", Encoding.UTF8.GetString(Credentials.Secret)},
		        {"grant_type", "refresh_token"}
	        };
        }

        private static Exception BuildException(HttpWebResponse http)
        {
	        var stream = http.GetResponseStream();
	        if (stream == null)
	        {
		        throw new Exception("Reponse stream is null");
	        }

			string jsonText;
	        using (var reader = new StreamReader(stream))
	        {
		        jsonText = reader.ReadToEnd();
	        }

	        var errorAnonimousObj = new
	        {
		        error = "",
		        error_description = ""
	        };

	        var isJson = http.ContentType.Contains("json");
			if (isJson && !string.IsNullOrEmpty(jsonText))
	        {
		        var value = JsonConvert.DeserializeAnonymousType(jsonText, errorAnonimousObj);
		        if (!string.IsNullOrEmpty(value?.error) && !string.IsNullOrEmpty(value.error_description))
		        {
			        return new Exception("Error: " + value.error + ". Description: " + value.error_description);
		        }
	        }

	        return new HttpException(http, isJson ? jsonText : string.Empty);
        }

        private void AccessTokenExpirationAction(object state)
        {
            AccessTokenExpiredEvent?.Invoke();
        }

        private void StartAccessTokenExpirationTimer(int expires)
        {
            var dueTime = (expires - expires / 5) * 1000;

            _accessTokenExpirationTimer.Change(dueTime, dueTime);
        }
    }
}
