using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using TELLERA.OAuthorization.Properties;

namespace TELLERA.OAuthorization.Classes
{
    public class LocalServerCodeReceiver
    {
        private const string LoopbackCallback = "http://localhost:{0}/authorize/";

        private const string ClosePageResponse = @"<html>
  <head><title>OAuth 2.0 Authentication Token Received</title></head>
  <body>
    Received verification code. You may now close this window.
 </body></html>";

        private const string ErrorPageResponse = @"<html>
  <head><title>OAuth 2.0 Authentication Token Received</title></head>
  <body>
  {0}.
 </body></html>";

        private string _redirectUri;

        public LocalServerCodeReceiver(string redirectUri = "")
        {
            _redirectUri = redirectUri;
        }

        public async Task<string> ReceiveCode(string url, CancellationToken token)
        {
            string authorizationCode = null;

            var listener = new HttpListener();
            listener.Prefixes.Add(RedirectUri);

            try
            {
                listener.Start();

                // Elsewhere than on Windows the desktop's opener starts the browser.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    System.Diagnostics.Process.Start("xdg-open", "\"" + url + "\"");
                else
                    System.Diagnostics.Process.Start(url);

                var context = await Task.Run(() => listener.GetContextAsync(), token);

                token.ThrowIfCancellationRequested();

                var coll = context.Request.QueryString;

                var withErrors = coll.AllKeys.Contains("error");
                var errorMessage = string.Format(Resources.Cannot_get_authorization_code___0_, coll["error"]);

                using (var writer = new StreamWriter(context.Response.OutputStream))
                {
                    await writer.WriteLineAsync(withErrors 
                        ? string.Format(ErrorPageResponse, WebUtility.HtmlEncode(errorMessage)) 
                        : ClosePageResponse);

                    token.ThrowIfCancellationRequested();

                    await writer.FlushAsync();
                }

                await Task.Delay(1000, token);

                context.Response.OutputStream.Close();

                if (withErrors)
                {
                    throw new Exception(errorMessage);
                }

                authorizationCode = coll.AllKeys.Any(item => item == "code")
                    ? coll["code"]
                    : null;
            }
            catch (ThreadAbortException) { }
            finally
            {
                listener.Close();
            }

            return authorizationCode;
        }

        private static int GetRandomUnusedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);

            try
            {
                listener.Start();
                return ((IPEndPoint) listener.LocalEndpoint).Port;
            }
            finally
            {
                listener.Stop();
            }
        }

        public string RedirectUri
        {
            get
            {
                if (!string.IsNullOrEmpty(_redirectUri))
                {
                    return _redirectUri;
                }

                return _redirectUri = string.Format(LoopbackCallback, GetRandomUnusedPort());
            }
        }
    }
}
