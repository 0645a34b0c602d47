using System;
using System.Net;
using System.Text;
using TELLERA.OAuthorization.Interfaces;

namespace TELLERA.OAuthorization.Classes
{
    public sealed class DropBoxOAuthorization2Client : OAuthorization2Client
    {
        private const string DropBoxAuthUrl = "https://www.dropbox.com/oauth2/authorize";
        private const string DropBoxTokenUrl = "https://api.dropboxapi.com/oauth2/token";
        private const string RedirectUrl = "http://localhost:9970/";
        
        public DropBoxOAuthorization2Client(IOAuthorizationCredentials credentials, IWebProxy proxy)
	        : base(proxy, RedirectUrl)
        {
	        Credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
        }

        protected override string GetAuthorizationCodeParameters => $"redirect_uri={RedirectUri}" +
                              $"&response_type=code" +
                              $"&client_id={Encoding.UTF8.GetString(Credentials.Id)}" +
                              $"&token_access_type=offline";
        
        protected override string AuthorizationUrl => Environment.GetEnvironmentVariable("DROPBOX_AUTH_URL") ?? DropBoxAuthUrl;

        protected override string TokenUrl => Environment.GetEnvironmentVariable("DROPBOX_TOKEN_URL") ?? DropBoxTokenUrl;
    }
}
