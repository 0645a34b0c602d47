// Stand-in for the Dropbox API v2, which cannot be reached here: the RPC calls files/list_folder
// (three entries a page, then files/list_folder/continue with the cursor), files/get_metadata,
// files/create_folder_v2 and files/delete_v2, and the content calls files/upload,
// files/upload_session/start, append_v2 and finish, and files/download with a Range. Files live in
// the "dropbox" folder of the data folder. Only access tokens that the sign-in stand-in issued are
// taken; a token asked for with a scope needs files.content.read or files.content.write for the
// call; errors come in Dropbox's JSON form.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    internal static class Dropbox
    {
        private const int PageSize = 3;
        private static readonly ConcurrentDictionary<string, string[]> Cursors = new ConcurrentDictionary<string, string[]>();
        private static readonly ConcurrentDictionary<string, string> Sessions = new ConcurrentDictionary<string, string>();

        private static string Root => Path.Combine(Program.Data, "dropbox");

        public static void Handle(HttpListenerContext context)
        {
            var endpoint = context.Request.Url.AbsolutePath.Substring("/2/".Length);
            var scope = SignIn.ScopeOf(context.Request.Headers["Authorization"]);
            if (scope == null)
            {
                Error(context, 401, "invalid_access_token", new JObject());
                return;
            }

            var reading = endpoint.StartsWith("files/list") || endpoint == "files/get_metadata" || endpoint == "files/download";
            var needed = reading ? "files.content.read" : "files.content.write";
            if (scope != "" && !scope.Split(' ').Contains(needed))
            {
                Error(context, 401, "missing_scope", new JObject { ["required_scope"] = needed });
                return;
            }

            byte[] body;
            using (var stream = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(stream);
                body = stream.ToArray();
            }

            var header = context.Request.Headers["Dropbox-API-Arg"];
            var argument = JObject.Parse(header ?? (body.Length > 0 ? System.Text.Encoding.UTF8.GetString(body) : "{}"));
            Directory.CreateDirectory(Root);
            switch (endpoint)
            {
                case "files/list_folder":
                    ListFolder(context, (string)argument["path"], (bool?)argument["recursive"] ?? false);
                    break;
                case "files/list_folder/continue":
                    if (Cursors.TryRemove((string)argument["cursor"] ?? "", out var rest))
                    {
                        Page(context, rest);
                    }
                    else
                    {
                        Error(context, 409, "reset", new JObject());
                    }

                    break;
                case "files/get_metadata":
                    var path = (string)argument["path"];
                    if (Exists(path))
                    {
                        Reply(context, Metadata(path));
                    }
                    else
                    {
                        Error(context, 409, "path/not_found", new JObject());
                    }

                    break;
                case "files/create_folder_v2":
                    path = (string)argument["path"];
                    if (Exists(path))
                    {
                        Error(context, 409, "path/conflict/folder", new JObject());
                        break;
                    }

                    Directory.CreateDirectory(Local(path));
                    Reply(context, new JObject { ["metadata"] = Metadata(path) });
                    break;
                case "files/delete_v2":
                    path = (string)argument["path"];
                    if (!Exists(path))
                    {
                        Error(context, 409, "path_lookup/not_found", new JObject());
                        break;
                    }

                    var metadata = Metadata(path);
                    if (Directory.Exists(Local(path)))
                    {
                        Directory.Delete(Local(path), true);
                    }
                    else
                    {
                        File.Delete(Local(path));
                    }

                    Reply(context, new JObject { ["metadata"] = metadata });
                    break;
                case "files/upload":
                    Commit(context, argument, body);
                    break;
                case "files/upload_session/start":
                    var id = Guid.NewGuid().ToString("N");
                    Sessions[id] = Path.Combine(Program.Data, "dropbox-session-" + id);
                    File.WriteAllBytes(Sessions[id], body);
                    Reply(context, new JObject { ["session_id"] = id });
                    break;
                case "files/upload_session/append_v2":
                    if (Append(context, argument["cursor"], body) != null)
                    {
                        Program.Reply(context, 200, "application/json", "null");
                    }

                    break;
                case "files/upload_session/finish":
                    var session = Append(context, argument["cursor"], body);
                    if (session != null)
                    {
                        Commit(context, argument["commit"], File.ReadAllBytes(session));
                        File.Delete(session);
                    }

                    break;
                case "files/download":
                    Download(context, (string)argument["path"]);
                    break;
                default:
                    Program.Reply(context, 400, "text/plain", "Unknown API function: " + endpoint);
                    break;
            }
        }

        private static void ListFolder(HttpListenerContext context, string path, bool recursive)
        {
            if (path != "" && !Directory.Exists(Local(path)))
            {
                Error(context, 409, "path/not_found", new JObject());
                return;
            }

            var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            Page(context, Directory.GetFileSystemEntries(Local(path), "*", option).OrderBy(entry => entry)
                .Select(entry => entry.Substring(Root.Length).Replace('\\', '/')).ToArray());
        }

        private static void Page(HttpListenerContext context, string[] paths)
        {
            var cursor = Guid.NewGuid().ToString("N");
            if (paths.Length > PageSize)
            {
                Cursors[cursor] = paths.Skip(PageSize).ToArray();
            }

            Reply(context, new JObject
            {
                ["entries"] = new JArray(paths.Take(PageSize).Where(Exists).Select(Metadata)),
                ["cursor"] = cursor,
                ["has_more"] = paths.Length > PageSize
            });
        }

        /// <summary>
        /// Appends a part at the offset the cursor names, which must be what the session holds.
        /// </summary>
        private static string Append(HttpListenerContext context, JToken cursor, byte[] body)
        {
            if (!Sessions.TryGetValue((string)cursor?["session_id"] ?? "", out var session))
            {
                Error(context, 409, "lookup_failed/not_found", new JObject());
                return null;
            }

            var held = new FileInfo(session).Length;
            if ((long)cursor["offset"] != held)
            {
                Error(context, 409, "lookup_failed/incorrect_offset", new JObject { ["correct_offset"] = held });
                return null;
            }

            using (var file = new FileStream(session, FileMode.Append))
            {
                file.Write(body, 0, body.Length);
            }

            return session;
        }

        /// <summary>
        /// Stores a file in "add" mode, which refuses a path that is taken; its parents are made.
        /// </summary>
        private static void Commit(HttpListenerContext context, JToken commit, byte[] content)
        {
            var path = (string)commit["path"];
            if (Exists(path))
            {
                Error(context, 409, "path/conflict/file", new JObject());
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Local(path)));
            File.WriteAllBytes(Local(path), content);
            Reply(context, Metadata(path));
        }

        private static void Download(HttpListenerContext context, string path)
        {
            if (!File.Exists(Local(path)))
            {
                Error(context, 409, "path/not_found", new JObject());
                return;
            }

            var content = File.ReadAllBytes(Local(path));
            context.Response.Headers["Dropbox-API-Result"] = Metadata(path).ToString(Formatting.None);
            var range = Regex.Match(context.Request.Headers["Range"] ?? "", @"bytes=(\d+)-(\d*)");
            if (!range.Success)
            {
                Program.Reply(context, 200, "application/octet-stream", content);
                return;
            }

            var from = long.Parse(range.Groups[1].Value);
            if (from >= content.Length)
            {
                Program.Reply(context, 416, "text/plain", "Requested range not satisfiable");
                return;
            }

            var to = range.Groups[2].Value == "" ? content.Length - 1 : Math.Min(long.Parse(range.Groups[2].Value), content.Length - 1);
            Program.Reply(context, 206, "application/octet-stream", content.Skip((int)from).Take((int)(to - from + 1)).ToArray());
        }

        private static string Local(string path)
        {
            return Root + (path ?? "");
        }

        private static bool Exists(string path)
        {
            return File.Exists(Local(path)) || Directory.Exists(Local(path));
        }

        private static JObject Metadata(string path)
        {
            var local = Local(path);
            var folder = Directory.Exists(local);
            var metadata = new JObject
            {
                [".tag"] = folder ? "folder" : "file",
                ["name"] = Path.GetFileName(local),
                ["id"] = "id:" + path.ToLowerInvariant().GetHashCode().ToString("x"),
                ["path_lower"] = path.ToLowerInvariant(),
                ["path_display"] = path
            };
            if (!folder)
            {
                metadata["size"] = new FileInfo(local).Length;
                metadata["server_modified"] = File.GetLastWriteTimeUtc(local).ToString("yyyy-MM-ddTHH:mm:ssZ");
            }

            return metadata;
        }

        private static void Reply(HttpListenerContext context, JObject result)
        {
            Program.Reply(context, 200, "application/json", result.ToString(Formatting.None));
        }

        private static void Error(HttpListenerContext context, int status, string summary, JObject error)
        {
            error[".tag"] = summary.Split('/')[0];
            Program.Reply(context, status, "application/json", new JObject { ["error_summary"] = summary + "/..", ["error"] = error }.ToString(Formatting.None));
        }
    }
}
