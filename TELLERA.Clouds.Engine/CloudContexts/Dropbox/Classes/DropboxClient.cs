using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.OAuthorization.Classes;

namespace TELLERA.Clouds.Engine.CloudContexts.Dropbox.Classes
{
    /// <summary>
    /// The Dropbox API v2 over HTTP: RPC calls with a JSON argument and result, and content calls
    /// with the argument in the Dropbox-API-Arg header and the file's bytes in the body. A refusal
    /// (403, or a token without the scope a call needs) becomes AccessDeniedCloudException, another
    /// JSON error a CloudException with its error summary, anything else HttpException.
    /// </summary>
    internal class DropboxClient
    {
        // DROPBOX_API_URL and DROPBOX_CONTENT_URL, when set, name other addresses of the API.
        private static readonly string ApiUrl = Environment.GetEnvironmentVariable("DROPBOX_API_URL") ?? "https://api.dropboxapi.com";
        private static readonly string ContentUrl = Environment.GetEnvironmentVariable("DROPBOX_CONTENT_URL") ?? "https://content.dropboxapi.com";

        private readonly WebProxy? _proxy;
        private readonly Func<string> _accessToken;

        public DropboxClient(WebProxy? proxy, Func<string> accessToken)
        {
            _proxy = proxy;
            _accessToken = accessToken;
        }

        public JObject Rpc(string endpoint, object argument)
        {
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(argument));
            var request = Create(ApiUrl, endpoint, "application/json");
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            return Json(Send(request));
        }

        public JObject Upload(string endpoint, object argument, byte[] content)
        {
            var request = Create(ContentUrl, endpoint, "application/octet-stream");
            request.Headers["Dropbox-API-Arg"] = Argument(argument);
            request.ContentLength = content.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(content, 0, content.Length);
            }

            return Json(Send(request));
        }

        /// <summary>
        /// The bytes from fromBytes to toBytes (inclusive) of a file, as a stream the caller closes.
        /// </summary>
        public Stream Download(string path, long fromBytes, long toBytes)
        {
            var request = Create(ContentUrl, "files/download", null);
            request.Headers["Dropbox-API-Arg"] = Argument(new { path });
            request.AddRange(fromBytes, toBytes);
            request.ContentLength = 0;
            return Send(request).GetResponseStream();
        }

        private HttpWebRequest Create(string url, string endpoint, string? contentType)
        {
            var request = (HttpWebRequest)WebRequest.Create(url + "/2/" + endpoint);
            request.Method = "POST";
            request.Proxy = _proxy;
            request.ContentType = contentType;
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + _accessToken();
            return request;
        }

        private static string Argument(object argument)
        {
            return JsonConvert.SerializeObject(argument, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
        }

        private static HttpWebResponse Send(HttpWebRequest request)
        {
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                string text;
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    text = reader.ReadToEnd();
                }

                JObject? error = null;
                try
                {
                    error = JObject.Parse(text);
                }
                catch (JsonException)
                {
                }

                var summary = (string?)error?["error_summary"];
                if (response.StatusCode == HttpStatusCode.Forbidden || (string?)error?["error"]?[".tag"] == "missing_scope")
                {
                    throw new AccessDeniedCloudException(summary ?? text);
                }

                if (summary != null)
                {
                    throw new CloudException(summary);
                }

                throw new HttpException(response, text);
            }
        }

        private static JObject Json(WebResponse response)
        {
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var text = reader.ReadToEnd();
                return text.Trim() == "null" || text.Trim() == "" ? new JObject() : JObject.Parse(text);
            }
        }
    }
}
