// Stand-in for the OAuth 2.0 sign-in services of Dropbox and Google (authorize page and token
// endpoint). The authorize page redirects to the redirect URI with a fresh code, or with error= when
// the client is unknown. The token endpoint issues access and refresh tokens for a code it gave out
// and for a refresh token it issued; it refuses a bad grant with a JSON error, and an unknown client
// or wrong secret with a plain-text 401.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Web;
using Newtonsoft.Json;

namespace CloudServices
{
    internal static class SignIn
    {
        public static readonly ConcurrentDictionary<string, string> Clients = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, string> Codes = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, string> RefreshTokens = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, string> AccessTokens = new ConcurrentDictionary<string, string>();

        public static int ExpiresIn = 3600;

        /// <summary>
        /// Whether an Authorization header carries an access token that this service issued.
        /// </summary>
        public static bool IsIssued(string authorization)
        {
            return authorization != null && authorization.StartsWith("Bearer ")
                && AccessTokens.ContainsKey(authorization.Substring("Bearer ".Length));
        }

        public static void Authorize(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            var redirect = query["redirect_uri"];
            var client = query["client_id"] ?? "";
            string answer;
            if (Clients.ContainsKey(client))
            {
                var code = NewToken();
                Codes[code] = client;
                answer = "code=" + code;
            }
            else
            {
                answer = "error=unauthorized_client";
            }

            context.Response.Redirect(redirect + (redirect.Contains("?") ? "&" : "?") + answer);
            context.Response.Close();
        }

        public static void Token(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                body = reader.ReadToEnd();
            }

            var form = HttpUtility.ParseQueryString(body);
            var client = form["client_id"] ?? "";
            if (!Clients.TryGetValue(client, out var secret) || secret != form["client_secret"])
            {
                Program.Reply(context, 401, "text/plain", "Unknown client");
                return;
            }

            string owner = null;
            var granted = form["grant_type"] == "authorization_code"
                ? Codes.TryRemove(form["code"] ?? "", out owner)
                : form["grant_type"] == "refresh_token" && RefreshTokens.TryGetValue(form["refresh_token"] ?? "", out owner);
            if (!granted || owner != client)
            {
                Program.Reply(context, 400, "application/json", JsonConvert.SerializeObject(new
                {
                    error = "invalid_grant",
                    error_description = "The code or refresh token was not issued to this client."
                }));
                return;
            }

            var accessToken = NewToken();
            AccessTokens[accessToken] = client;
            string refreshToken = null;
            if (form["grant_type"] == "authorization_code")
            {
                refreshToken = NewToken();
                RefreshTokens[refreshToken] = client;
            }

            Program.Reply(context, 200, "application/json", JsonConvert.SerializeObject(new
            {
                access_token = accessToken,
                expires_in = ExpiresIn,
                token_type = "bearer",
                refresh_token = refreshToken
            }));
        }

        private static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
