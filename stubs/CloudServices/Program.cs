// Stand-in host for the web services that cannot be reached here: serves them on 127.0.0.1.
// Usage: CloudServices.exe --port N [--expires SECONDS] [--client ID:SECRET]...
using System;
using System.Net;
using System.Threading;

namespace CloudServices
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = 8790;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--expires": SignIn.ExpiresIn = int.Parse(args[i + 1]); break;
                    case "--client":
                        var client = args[i + 1].Split(':');
                        SignIn.Clients[client[0]] = client[1];
                        break;
                }
            }

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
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
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/oauth2/authorize": SignIn.Authorize(context); break;
                    case "/oauth2/token": SignIn.Token(context); break;
                    default: Reply(context, 404, "text/plain", "Not found"); break;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                Reply(context, 500, "text/plain", ex.Message);
            }
        }

        internal static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
