using System;
using System.Net;
using System.Text;
using System.Linq;
using TELLERA.OAuthorization.Interfaces;

namespace TELLERA.OAuthorization.Classes
{
    public sealed class GoogleOAuthorization2Client : OAuthorization2Client
    {
        private static readonly string[] GoogleDriveScopes = 
        {
            "https://www.googleapis.com/auth/drive.file"
        };

        private const string GoogleDriveAuthUrl = "https://accounts.google.com/o/oauth2/auth";
        private const string GoogleDriveTokenUrl = "https://www.googleapis.com/oauth2/v3/token";

        public GoogleOAuthorization2Client(IOAuthorizationCredentials credentials, IWebProxy proxy = null)
	        :base(proxy)
        {
	        Credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
        }

        protected override string GetAuthorizationCodeParameters => 
            $"scope={string.Join(",", GoogleDriveScopes)}" + 
            $"&redirect_uri={RedirectUri}" +
            $"&response_type=code&client_id={Encoding.UTF8.GetString(Credentials.Id)}";

        protected override string AuthorizationUrl => Environment.GetEnvironmentVariable("GOOGLE_AUTH_URL") ?? GoogleDriveAuthUrl;

        protected override string TokenUrl => Environment.GetEnvironmentVariable("GOOGLE_TOKEN_URL") ?? GoogleDriveTokenUrl;
    }
}
