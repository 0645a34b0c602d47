// Stand-in for the OAuth 2.0 sign-in services of Dropbox and Google (authorize page and token
// endpoint). The authorize page redirects to the redirect URI with a fresh code, or with error= when
// the client is unknown. The token endpoint issues access and refresh tokens for a code it gave out
// and for a refresh token it issued; it refuses a bad grant with a JSON error, and an unknown client
// or wrong secret with a plain-text 401. A token carries the scope that the authorize page was asked
// for, and the APIs check it.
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
        private static readonly ConcurrentDictionary<string, Grant> Codes = new ConcurrentDictionary<string, Grant>();
        private static readonly ConcurrentDictionary<string, Grant> RefreshTokens = new ConcurrentDictionary<string, Grant>();
        private static readonly ConcurrentDictionary<string, Grant> AccessTokens = new ConcurrentDictionary<string, Grant>();

        public static int ExpiresIn = 3600;

        private class Grant
        {
            public string Client;
            public string Scope;
        }

        /// <summary>
        /// The scope of the access token that an Authorization header carries, "" for a token
        /// asked for without one, or null when this service did not issue the token.
        /// </summary>
        public static string ScopeOf(string authorization)
        {
            return authorization != null && authorization.StartsWith("Bearer ")
                && AccessTokens.TryGetValue(authorization.Substring("Bearer ".Length), out var grant) ? grant.Scope : null;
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
                Codes[code] = new Grant { Client = client, Scope = query["scope"] ?? "" };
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

            Grant grant = null;
            var granted = form["grant_type"] == "authorization_code"
                ? Codes.TryRemove(form["code"] ?? "", out grant)
                : form["grant_type"] == "refresh_token" && RefreshTokens.TryGetValue(form["refresh_token"] ?? "", out grant);
            if (!granted || grant.Client != client)
            {
                Program.Reply(context, 400, "application/json", JsonConvert.SerializeObject(new
                {
                    error = "invalid_grant",
                    error_description = "The code or refresh token was not issued to this client."
                }));
                return;
            }

            var accessToken = NewToken();
            AccessTokens[accessToken] = grant;
            string refreshToken = null;
            if (form["grant_type"] == "authorization_code")
            {
                refreshToken = NewToken();
                RefreshTokens[refreshToken] = grant;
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
