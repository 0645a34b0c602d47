// Stand-in for the Google Drive API v3, which cannot be reached here: the files calls that the
// engine's request factory sends (list with the q filters, newest first, "count" items a page;
// create a folder or a file; a resumable upload session and its Content-Range fragments; a simple
// upload of a file's content; a download, with a Range; delete). Metadata is kept in memory and
// contents in files of the data folder. Only access tokens that the sign-in stand-in issued for a
// Drive scope are taken; errors come in Drive's JSON form.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    internal static class Drive
    {
        private const string FolderMimeType = "application/vnd.google-apps.folder";
        private static readonly ConcurrentDictionary<string, Item> Items = new ConcurrentDictionary<string, Item>();
        private static readonly ConcurrentDictionary<string, Item> Sessions = new ConcurrentDictionary<string, Item>();
        private static readonly object Clock = new object();
        private static DateTime _lastModified;

        private class Item
        {
            public string Id = Guid.NewGuid().ToString("N");
            public string Name;
            public string MimeType = "application/octet-stream";
            public string Parent;
            public DateTime Modified;

            public bool IsFolder => MimeType == FolderMimeType;
            public string Content => Path.Combine(Program.Data, Id);
        }

        static Drive()
        {
            Items["root"] = new Item { Id = "root", Name = "My Drive", MimeType = FolderMimeType };
        }

        public static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var scope = SignIn.ScopeOf(request.Headers["Authorization"]);
            if (scope == null)
            {
                Error(context, 401, "Invalid Credentials");
                return;
            }

            if (!scope.Contains("googleapis.com/auth/drive"))
            {
                Error(context, 403, "Insufficient Permission: Request had insufficient authentication scopes.");
                return;
            }

            var path = request.Url.AbsolutePath;
            var id = path.Substring(path.IndexOf("/files", StringComparison.Ordinal) + "/files".Length).Trim('/');
            var upload = path.StartsWith("/upload/");
            switch (request.HttpMethod)
            {
                case "GET" when id == "":
                    List(context);
                    break;
                case "GET" when request.QueryString["alt"] == "media":
                    Download(context, Find(context, id));
                    break;
                case "POST" when upload:
                    StartSession(context);
                    break;
                case "POST":
                    Reply(context, 200, Create(context, ReadMetadata(context), null));
                    break;
                case "PUT" when upload:
                    ContinueSession(context);
                    break;
                case "PATCH" when upload:
                    var item = Find(context, id);
                    if (item != null)
                    {
                        Reply(context, 200, Write(item, ReadBody(request), 0));
                    }

                    break;
                case "DELETE":
                    item = Find(context, id);
                    if (item != null)
                    {
                        Delete(item);
                        Program.Reply(context, 204, "text/plain", "");
                    }

                    break;
                default:
                    Error(context, 404, "Not found");
                    break;
            }
        }

        private static void List(HttpListenerContext context)
        {
            var q = context.Request.QueryString["q"] ?? "";
            IEnumerable<Item> items = Items.Values.Where(item => item.Id != "root");
            foreach (Match clause in Regex.Matches(q, @"'((?:[^'\\]|\\.)*)' in parents|(\w+)\s*(=|!=|<)\s*'((?:[^'\\]|\\.)*)'"))
            {
                if (clause.Groups[1].Success)
                {
                    var parent = Unescape(clause.Groups[1].Value);
                    items = items.Where(item => item.Parent == parent);
                    continue;
                }

                var value = Unescape(clause.Groups[4].Value);
                var op = clause.Groups[3].Value;
                switch (clause.Groups[2].Value)
                {
                    case "name":
                        items = items.Where(item => item.Name == value);
                        break;
                    case "mimeType":
                        items = items.Where(item => (item.MimeType == value) == (op == "="));
                        break;
                    case "modifiedTime":
                        var before = DateTime.Parse(value, null, System.Globalization.DateTimeStyles.RoundtripKind).ToUniversalTime();
                        items = items.Where(item => item.Modified < before);
                        break;
                }
            }

            var count = int.TryParse(context.Request.QueryString["count"], out var n) ? n : 100;
            var files = new JObject { ["files"] = new JArray(items.OrderByDescending(item => item.Modified).Take(count).Select(Json)) };
            Program.Reply(context, 200, "application/json", files.ToString(Formatting.None));
        }

        private static Item Create(HttpListenerContext context, JObject metadata, byte[] content)
        {
            var parent = (string)metadata["parents"]?.First ?? "root";
            if (!Items.TryGetValue(parent, out var folder) || !folder.IsFolder)
            {
                Error(context, 404, "File not found: " + parent);
                return null;
            }

            var item = new Item { Name = (string)metadata["name"], MimeType = (string)metadata["mimeType"] ?? "application/octet-stream", Parent = parent };
            Write(item, content ?? new byte[0], 0);
            Items[item.Id] = item;
            return item;
        }

        private static void StartSession(HttpListenerContext context)
        {
            var metadata = ReadMetadata(context);
            var parent = (string)metadata["parents"]?.First ?? "root";
            if (!Items.ContainsKey(parent))
            {
                Error(context, 404, "File not found: " + parent);
                return;
            }

            var session = new Item { Name = (string)metadata["name"], Parent = parent };
            File.WriteAllBytes(session.Content, new byte[0]);
            Sessions[session.Id] = session;
            context.Response.Headers["Location"] = $"http://{context.Request.Url.Authority}/upload/drive/v3/files?uploadType=resumable&upload_id={session.Id}";
            Program.Reply(context, 200, "text/plain", "");
        }

        /// <summary>
        /// A fragment goes at the end of what the session holds; the one that reaches the total
        /// size creates the file.
        /// </summary>
        private static void ContinueSession(HttpListenerContext context)
        {
            var range = Regex.Match(context.Request.Headers["Content-Range"] ?? "", @"bytes (\d+)-(\d+)/(\d+|\*)");
            if (!Sessions.TryGetValue(context.Request.QueryString["upload_id"] ?? "", out var session) || !range.Success)
            {
                Error(context, 404, "Upload session not found");
                return;
            }

            var from = long.Parse(range.Groups[1].Value);
            if (from != new FileInfo(session.Content).Length)
            {
                Error(context, 400, "Fragment does not continue the upload");
                return;
            }

            Write(session, ReadBody(context.Request), from);
            var last = long.Parse(range.Groups[2].Value);
            if (range.Groups[3].Value != (last + 1).ToString())
            {
                context.Response.Headers["Range"] = $"bytes=0-{last}";
                Program.Reply(context, 308, "text/plain", "");
                return;
            }

            Sessions.TryRemove(session.Id, out _);
            Items[session.Id] = session;
            Reply(context, 200, session);
        }

        private static void Download(HttpListenerContext context, Item item)
        {
            if (item == null)
            {
                return;
            }

            var content = File.ReadAllBytes(item.Content);
            var range = Regex.Match(context.Request.Headers["Range"] ?? "", @"bytes=(\d+)-(\d*)");
            if (!range.Success)
            {
                Program.Reply(context, 200, "application/octet-stream", content);
                return;
            }

            var from = long.Parse(range.Groups[1].Value);
            var to = range.Groups[2].Value == "" ? content.Length - 1 : Math.Min(long.Parse(range.Groups[2].Value), content.Length - 1);
            if (from >= content.Length)
            {
                Error(context, 416, "Request range not satisfiable");
                return;
            }

            context.Response.Headers["Content-Range"] = $"bytes {from}-{to}/{content.Length}";
            Program.Reply(context, 206, "application/octet-stream", content.Skip((int)from).Take((int)(to - from + 1)).ToArray());
        }

        private static void Delete(Item item)
        {
            foreach (var child in Items.Values.Where(child => child.Parent == item.Id).ToList())
            {
                Delete(child);
            }

            Items.TryRemove(item.Id, out _);
            File.Delete(item.Content);
        }

        private static Item Write(Item item, byte[] bytes, long offset)
        {
            using (var file = new FileStream(item.Content, FileMode.OpenOrCreate))
            {
                file.SetLength(offset);
                file.Position = offset;
                file.Write(bytes, 0, bytes.Length);
            }

            lock (Clock)
            {
                var now = DateTime.UtcNow;
                now = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
                item.Modified = _lastModified = now > _lastModified ? now : _lastModified.AddMilliseconds(1);
            }

            return item;
        }

        private static Item Find(HttpListenerContext context, string id)
        {
            if (Items.TryGetValue(id, out var item) && id != "root")
            {
                return item;
            }

            Error(context, 404, "File not found: " + id);
            return null;
        }

        private static JObject Json(Item item)
        {
            var json = new JObject
            {
                ["id"] = item.Id,
                ["name"] = item.Name,
                ["mimeType"] = item.MimeType,
                ["modifiedTime"] = item.Modified.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                ["trashed"] = false
            };
            if (!item.IsFolder)
            {
                var content = File.ReadAllBytes(item.Content);
                json["size"] = content.Length.ToString();
                using (var md5 = MD5.Create())
                {
                    json["md5Checksum"] = BitConverter.ToString(md5.ComputeHash(content)).Replace("-", "").ToLowerInvariant();
                }
            }

            return json;
        }

        private static JObject ReadMetadata(HttpListenerContext context)
        {
            return JObject.Parse(System.Text.Encoding.UTF8.GetString(ReadBody(context.Request)));
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var body = new MemoryStream())
            {
                request.InputStream.CopyTo(body);
                return body.ToArray();
            }
        }

        private static string Unescape(string value)
        {
            return Regex.Replace(value, @"\\(.)", "$1");
        }

        private static void Reply(HttpListenerContext context, int status, Item item)
        {
            if (item != null)
            {
                Program.Reply(context, status, "application/json", Json(item).ToString(Formatting.None));
            }
        }

        private static void Error(HttpListenerContext context, int code, string message)
        {
            Program.Reply(context, code, "application/json", new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } }.ToString(Formatting.None));
        }
    }
}
