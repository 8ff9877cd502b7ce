// Stand-in for the product's web API (the HTTP server at BradazaAppManager.BaseURL: localization, colour sets,
// VRChat settings, avatar upload and its status, products and closet) and for its OAuth sign-in service
// (remoteAPISettings.json "oauth_url"); not the product's server. It answers only the paths the app calls, from
// the data files in data/ (copied to webstub-data/ beside the output) and the state the requests build up. The
// sessions it issues are kept in its data folder (sessions.txt, lines "<session id>\t<user>"), so a restart
// knows them; the native library's stand-in reads the same record to take on only the sessions issued here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace WebStub
{
    public sealed class Server : IDisposable
    {
        /// <summary>Stages an avatar upload goes through; each status poll moves it one stage on.</summary>
        public static readonly string[] UploadStages = { "Queued", "Building", "Uploading", "Done" };

        private static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly JsonDocumentOptions JsonIn = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        private readonly HttpListener listener;
        private readonly object gate = new object();
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();          // session id -> user
        private readonly Dictionary<string, List<string>> closets = new Dictionary<string, List<string>>(); // user -> guids
        private readonly Dictionary<string, string> vrchatUsers = new Dictionary<string, string>();         // user -> stored VRChat name
        private readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();            // status id -> upload

        private sealed class Upload
        {
            public string User, Guid;
            public bool Dev;
            public int Stage;
        }

        public string BaseUrl { get; }
        /// <summary>The sign-in address to put in remoteAPISettings.json "oauth_url".</summary>
        public string OAuthUrl => BaseUrl + "/oauth/signin";
        public string DataDir { get; }
        /// <summary>The record of the sessions this stand-in issued, in its data folder.</summary>
        public string SessionsFile => Path.Combine(DataDir, "sessions.txt");

        private Server(HttpListener listener, string baseUrl, string dataDir)
        {
            this.listener = listener;
            BaseUrl = baseUrl;
            DataDir = dataDir;
        }

        /// <summary>
        /// Starts serving on 127.0.0.1:port (0 = a free port) from dataDir (default: webstub-data beside the
        /// program). The base URL has no trailing slash, as the app appends paths starting with '/'.
        /// </summary>
        public static Server Start(int port = 0, string dataDir = null)
        {
            dataDir = Path.GetFullPath(dataDir ?? Path.Combine(AppContext.BaseDirectory, "webstub-data"));
            if (!Directory.Exists(dataDir))
                throw new DirectoryNotFoundException("web stand-in data not found: " + dataDir);
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try
                {
                    l.Start();
                }
                catch (HttpListenerException) when (port == 0 && attempt < 10)
                {
                    l.Close();
                    continue;
                }
                var server = new Server(l, "http://127.0.0.1:" + p, dataDir);
                if (File.Exists(server.SessionsFile))
                    foreach (var line in File.ReadAllLines(server.SessionsFile))
                        if (line.Split('\t', 2) is { Length: 2 } kv) server.sessions[kv[0]] = kv[1];
                Task.Run(server.Loop);
                return server;
            }
        }

        private static int FreePort()
        {
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int p = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return p;
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        /// <summary>Signs a user in as the OAuth route does; returns the session id (cookie "s=&lt;id&gt;").</summary>
        public string SignIn(string username)
        {
            if (string.IsNullOrEmpty(username)) throw new ArgumentException("username required", nameof(username));
            string id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            lock (gate)
            {
                sessions[id] = username;
                File.AppendAllText(SessionsFile, id + "\t" + username + "\n");
            }
            return id;
        }

        /// <summary>The guids in the closet of the user a session belongs to (empty if none).</summary>
        public IReadOnlyList<string> GetCloset(string sessionId)
        {
            lock (gate)
            {
                if (sessionId != null && sessions.TryGetValue(sessionId, out var user) && closets.TryGetValue(user, out var c))
                    return c.ToList();
                return new List<string>();
            }
        }

        /// <summary>The avatar guids the user a session belongs to submitted for upload, in order.</summary>
        public IReadOnlyList<string> GetUploads(string sessionId)
        {
            lock (gate)
            {
                if (sessionId == null || !sessions.TryGetValue(sessionId, out var user)) return new List<string>();
                return uploads.Values.Where(u => u.User == user).Select(u => u.Guid).ToList();
            }
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            int status;
            JsonNode body;
            string setCookie = null;
            try
            {
                (status, body, setCookie) = Route(req);
            }
            catch (Exception e)
            {
                status = 500;
                body = Error(e.Message);
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString(JsonOut));
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                if (setCookie != null) ctx.Response.AppendHeader("Set-Cookie", setCookie);
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
            {
                // The client went away; nothing to answer.
            }
        }

        private (int, JsonNode, string) Route(HttpListenerRequest req)
        {
            string path = req.Url.AbsolutePath.TrimEnd('/');
            string method = req.HttpMethod;
            string[] seg = path.Split('/', StringSplitOptions.RemoveEmptyEntries);

            if (path == "/oauth/signin" && (method == "GET" || method == "POST"))
                return OAuthSignIn(req);

            if (method == "GET" && seg.Length == 5 && path.StartsWith("/vdot/v1/app/localization/"))
                return AppFile(seg[4], "localization.json", "languages");
            if (method == "GET" && seg.Length == 5 && path.StartsWith("/vdot/v1/app/colorsets/"))
                return AppFile(seg[4], "colorsets.json", "item_colors");
            if (method == "GET" && seg.Length == 4 && path.StartsWith("/vdot/v1/products/"))
                return Products(seg[3], SessionUser(req));
            if (method == "GET" && path == "/vdot/v1/person/closet/add")
                return ClosetAdd(SessionUser(req), req.QueryString["guid"]);
            if (method == "GET" && path == "/vdot/v1/person/closet/reset")
                return ClosetReset(SessionUser(req));
            if (method == "GET" && path == "/api/v3/vrchat/settings")
                return VRChatSettings(SessionUser(req));

            if (method == "POST" && path.StartsWith("/vdot/v1/temp/vrchat/"))
            {
                string user = SessionUser(req);
                var form = ReadForm(req);
                if (user == null)
                    return (401, Error("not signed in"), null);
                if (path == "/vdot/v1/temp/vrchat/submit")
                    return Submit(user, form);
                if (seg.Length == 6 && path.StartsWith("/vdot/v1/temp/vrchat/status/"))
                    return UploadStatus(user, seg[5]);
                if (path == "/vdot/v1/temp/vrchat/credentials/verify")
                    return Verify(user);
                if (path == "/vdot/v1/temp/vrchat/credentials/verify/store")
                    return VerifyAndStore(user, form);
            }
            return (404, Error("no such route: " + method + " " + path), null);
        }

        private static JsonObject Error(string message) => new JsonObject { ["error"] = message };

        // ---- data files ----

        private JsonNode ReadData(string relativePath)
        {
            string file = Path.Combine(DataDir, relativePath);
            if (!File.Exists(file)) return null;
            return JsonNode.Parse(File.ReadAllText(file), documentOptions: JsonIn);
        }

        private static bool ValidAppId(string appId) => appId.Length > 0 && appId.All(char.IsDigit);

        /// <summary>{"key": [...]} from data/apps/{appId}/{file}; the file's "_about" is not served.</summary>
        private (int, JsonNode, string) AppFile(string appId, string file, string key)
        {
            if (!ValidAppId(appId)) return (400, Error("bad app id"), null);
            var data = ReadData(Path.Combine("apps", appId, file));
            if (data == null) return (404, Error("unknown app " + appId), null);
            return (200, new JsonObject { [key] = data[key]?.DeepClone() ?? new JsonArray() }, null);
        }

        private IEnumerable<(string app, JsonObject product)> AllProducts()
        {
            string apps = Path.Combine(DataDir, "apps");
            if (!Directory.Exists(apps)) yield break;
            foreach (var dir in Directory.GetDirectories(apps))
            {
                string app = Path.GetFileName(dir);
                var data = ReadData(Path.Combine("apps", app, "products.json"));
                if (data?["products"] is JsonArray list)
                    foreach (var p in list.OfType<JsonObject>()) yield return (app, p);
            }
        }

        // ---- sessions ----

        /// <summary>
        /// The user of the request's session cookie "s=&lt;id&gt;", or null without one. A session this
        /// stand-in did not issue (the account server, i.e. the native library's stand-in, issued it) is taken
        /// on as a user of its own, named after the session.
        /// </summary>
        private string SessionUser(HttpListenerRequest req)
        {
            string header = req.Headers["Cookie"];
            if (string.IsNullOrEmpty(header)) return null;
            foreach (var part in header.Split(';'))
            {
                var kv = part.Trim().Split('=', 2);
                if (kv.Length == 2 && kv[0] == "s" && kv[1].Length > 0)
                {
                    lock (gate)
                    {
                        if (!sessions.TryGetValue(kv[1], out var user))
                            sessions[kv[1]] = user = "session-" + kv[1];
                        return user;
                    }
                }
            }
            return null;
        }

        private (int, JsonNode, string) OAuthSignIn(HttpListenerRequest req)
        {
            string username = req.QueryString["username"];
            if (string.IsNullOrEmpty(username) && req.HttpMethod == "POST")
                ReadForm(req).TryGetValue("username", out username);
            if (string.IsNullOrEmpty(username))
                return (400, Error("username required"), null);
            string id = SignIn(username);
            return (200, new JsonObject { ["session_id"] = id, ["username"] = username }, "s=" + id + "; Path=/; HttpOnly");
        }

        // ---- shop ----

        private (int, JsonNode, string) Products(string appId, string user)
        {
            if (!ValidAppId(appId)) return (400, Error("bad app id"), null);
            var data = ReadData(Path.Combine("apps", appId, "products.json"));
            if (data == null) return (404, Error("unknown app " + appId), null);
            List<string> closet;
            lock (gate) closet = user != null && closets.TryGetValue(user, out var c) ? c.ToList() : new List<string>();
            var list = new JsonArray();
            foreach (var p in (data["products"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                var o = (JsonObject)p.DeepClone();
                o["in_closet"] = closet.Contains((string)p["guid"]);
                list.Add(o);
            }
            return (200, new JsonObject { ["products"] = list }, null);
        }

        private (int, JsonNode, string) ClosetAdd(string user, string guid)
        {
            if (user == null) return (401, Error("not signed in"), null);
            if (string.IsNullOrEmpty(guid)) return (400, Error("guid required"), null);
            if (!AllProducts().Any(p => (string)p.product["guid"] == guid))
                return (404, Error("no product " + guid), null);
            lock (gate)
            {
                if (!closets.TryGetValue(user, out var c)) closets[user] = c = new List<string>();
                if (!c.Contains(guid)) c.Add(guid);
                return (200, new JsonObject { ["guid"] = guid, ["closet"] = new JsonArray(c.Select(g => (JsonNode)g).ToArray()) }, null);
            }
        }

        private (int, JsonNode, string) ClosetReset(string user)
        {
            if (user == null) return (401, Error("not signed in"), null);
            lock (gate) closets.Remove(user);
            return (200, new JsonObject { ["closet"] = new JsonArray() }, null);
        }

        // ---- VRChat ----

        private JsonObject UserRecord(string user)
        {
            var data = ReadData("users.json");
            return (data?["users"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(u => (string)u["username"] == user);
        }

        private (int, JsonNode, string) VRChatSettings(string user)
        {
            if (user == null) return (401, new JsonObject { ["Status"] = 1, ["AvatarSlots"] = 0 }, null);
            var record = UserRecord(user);
            int slots = (int?)record?["avatar_slots"] ?? (int?)ReadData("users.json")?["default_avatar_slots"] ?? 0;
            return (200, new JsonObject { ["Status"] = 0, ["AvatarSlots"] = slots }, null);
        }

        private (int, JsonNode, string) Submit(string user, Dictionary<string, string> form)
        {
            if (!form.TryGetValue("guid", out var guid) || string.IsNullOrEmpty(guid))
                return (400, Error("guid required"), null);
            string id = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
            lock (gate) uploads[id] = new Upload { User = user, Guid = guid, Dev = form.ContainsKey("dev") };
            return (200, new JsonObject { ["status_id"] = id }, null);
        }

        private (int, JsonNode, string) UploadStatus(string user, string id)
        {
            lock (gate)
            {
                if (!uploads.TryGetValue(id, out var up)) return (404, Error("unknown status id " + id), null);
                if (up.User != user) return (403, Error("status id of another user"), null);
                int total = UploadStages.Length - 1;
                if (up.Stage < total) up.Stage++;
                bool complete = up.Stage == total;
                return (200, new JsonObject
                {
                    ["stage"] = up.Stage,
                    ["total_stages"] = total,
                    ["success"] = complete,
                    ["complete"] = complete,
                    ["status"] = UploadStages[up.Stage],
                }, null);
            }
        }

        private (int, JsonNode, string) Verify(string user)
        {
            lock (gate)
            {
                if (vrchatUsers.TryGetValue(user, out var name))
                    return (200, new JsonObject { ["vrchat_username"] = name }, null);
            }
            return (404, Error("no VRChat credentials stored"), null);
        }

        private (int, JsonNode, string) VerifyAndStore(string user, Dictionary<string, string> form)
        {
            form.TryGetValue("vrchat_username", out var name);
            form.TryGetValue("vrchat_password", out var password);
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
                return (400, Error("vrchat_username and vrchat_password required"), null);
            var record = UserRecord(name);
            if (record == null || (string)record["vrchat_password"] != password)
                return (401, Error("invalid VRChat credentials"), null);
            lock (gate) vrchatUsers[user] = name;
            return (200, new JsonObject { ["vrchat_username"] = name }, null);
        }

        // ---- request bodies ----

        /// <summary>Fields of a multipart/form-data or application/x-www-form-urlencoded body.</summary>
        private static Dictionary<string, string> ReadForm(HttpListenerRequest req)
        {
            var fields = new Dictionary<string, string>();
            if (!req.HasEntityBody) return fields;
            byte[] body;
            using (var ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string type = req.ContentType ?? "";
            if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var pair in Encoding.UTF8.GetString(body).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split('=', 2);
                    fields[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
                }
                return fields;
            }
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (!type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) || b < 0) return fields;
            string boundary = "--" + type.Substring(b + 9).Split(';')[0].Trim().Trim('"');
            // Latin-1 keeps one char per byte, so part offsets stay byte offsets.
            string text = Encoding.Latin1.GetString(body);
            foreach (var part in text.Split(boundary))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0) continue;
                string headers = part.Substring(0, headerEnd);
                int n = headers.IndexOf("name=\"", StringComparison.OrdinalIgnoreCase);
                if (n < 0) continue;
                string name = headers.Substring(n + 6, headers.IndexOf('"', n + 6) - n - 6);
                string value = part.Substring(headerEnd + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                fields[name] = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(value));
            }
            return fields;
        }
    }
}
