// Stand-in host for the web services that cannot be reached here: serves them on 127.0.0.1.
// Usage: CloudServices.exe --port N [--data FOLDER] [--expires SECONDS] [--client ID:SECRET]...
using System;
using System.Net;
using System.Threading;

namespace CloudServices
{
    internal static class Program
    {
        /// <summary>
        /// The folder where the storage services keep their files.
        /// </summary>
        internal static string Data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "CloudServices");

        private static void Main(string[] args)
        {
            var port = 8790;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--expires": SignIn.ExpiresIn = int.Parse(args[i + 1]); break;
                    case "--data": Data = args[i + 1]; break;
                    case "--client":
                        var client = args[i + 1].Split(':');
                        SignIn.Clients[client[0]] = client[1];
                        break;
                }
            }

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            System.IO.Directory.CreateDirectory(Data);
            listener.Start();
            Console.WriteLine($"Listening on http://127.0.0.1:{port}/");
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            try
            {
                var path = context.Request.Url.AbsolutePath;
                if (path == "/oauth2/authorize")
                {
                    SignIn.Authorize(context);
                }
                else if (path == "/oauth2/token")
                {
                    SignIn.Token(context);
                }
                else if (path.StartsWith("/drive/v3/files") || path.StartsWith("/upload/drive/v3/files"))
                {
                    Drive.Handle(context);
                }
                else if (path.StartsWith("/2/"))
                {
                    Dropbox.Handle(context);
                }
                else
                {
                    Reply(context, 404, "text/plain", "Not found");
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    Reply(context, 500, "text/plain", ex.Message);
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        internal static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            Reply(context, status, contentType, System.Text.Encoding.UTF8.GetBytes(body));
        }

        internal static void Reply(HttpListenerContext context, int status, string contentType, byte[] bytes)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
