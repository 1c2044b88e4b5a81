// Stand-in for the game's backend web server (platform log in, global properties, server configuration, ...): plain HTTP on 127.0.0.1.
//
// Data folder (the folder given to Start; the backend reads its "backend" subfolder, plus gameserver.json beside it):
//   gameserver.json                 "port" (default 19933) and optional "zone" of the stand-in game server; sfsConfig.xml points at them.
//   backend/backend.json            {"port": 18080, "zone": "...", "idVideoGame": 1, "showPubli": false, "maintenance": false}
//                                   all optional; "zone" is used when gameserver.json gives none.
//   backend/accounts.json           [{"email", "password", "idUser", "nick", "token", "gender", "facebookToken", "googleToken"}, ...]
//                                   the platform accounts; sign-ups, Facebook and Google+ log ins add accounts for the run only.
//   backend/deviceProperty.json     the global properties list: [{"code": "global_properties", "value": {...}}, ...];
//                                   a value that is not a string is sent as its JSON text, as the game parses it.
//   backend/otherGames.json         the other games list: [{"gameName", "android", ...}, ...]
//   backend/devicePayments.json     optional, the store's SKUs: {"PLAYSTORE": [...], "ITUNES": [...]}; 404 when missing.
//   backend/translations/NAME.properties   optional translations (NAME is e.g. common_en or GAME_es); 404 when missing,
//                                   so the game falls back to its bundled locales. lastUpdate answers the file's __LAST_UPDATE__.
//   backend/static/...              optional content host files, served under /static/ (global property static_content_server_url).
// In every JSON file served, the text $BACKEND is replaced with this server's base URL (http://127.0.0.1:PORT).
//
// Paths answered (GAME, DEVICE and ids are taken as they come):
//   GET  /facebook/game/GAME/deviceProperty/DEVICE       deviceProperty.json
//   GET  /facebook/game/GAME/sfsConfig.xml               <SmartFoxConfig> with ip 127.0.0.1, the game server's port and zone
//   GET  /facebook/game/token/FBTOKEN/EXPIRES/           credentials of the account of that Facebook token (made if new)
//   GET  /home/game/GAME/maintenance                     {"maintenance": false}
//   GET  /home/game/otherGames                           otherGames.json
//   GET  /api/platform/status/GAME/DEVICE                credentials of talsavikToken, or errorCode 2
//   GET  /api/platform/login/GAME/DEVICE                 credentials of email/password, or errorCode 6
//   GET  /api/platform/register/GAME/DEVICE              credentials of a new account, or errorCode 8 (e-mail taken) / 9
//   GET  /api/platform/recover/GAME/DEVICE               {} for a known e-mail, or errorCode 6
//   GET  /api/platform/logout                            {} (the token stops being valid until the next log in)
//   POST /api/google/login/token/GAME/DEVICE/            credentials of the account of that Google+ id_token (made if new)
//   GET  /api/translations/unity/NAME/lastUpdate         translations/NAME.properties' __LAST_UPDATE__, or 404
//   GET  /api/translations/CATEGORY/NAME.properties      translations/NAME.properties, or 404
//   GET  /api/payment/PLATFORM/GAMEID/devicePayments     devicePayments.json, or 404
//   POST /api/payment/android/IDVIDEOGAME/confirm/IDUSER {"consume": false, ...}: a receipt is never confirmed
//   POST /api/payment/itunes/GAME/                       {"consume": false, ...}
//   POST /api/amazonSNS/createEndPoint/IDVIDEOGAME       {"success": "true", "endPointArn", "uid"}
//   GET  /api/mailing/pushNotification/callback          {"success": true}
//   POST /api/push/action/...                            {"success": true} (a push's server action, its "url" pointed here)
//   GET  /static/...                                     files of static/, or 404
//   GET  /api/social/friends[/ID]                        see BackendSocial.cs
// Anything else: 404. Every request is logged: one line to stdout and one in Backend.Log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Servers
{
    public static partial class Backend
    {
        public const int DefaultPort = 18080;
        public const int DefaultGameServerPort = 19933;

        /// <summary>One line a request: "METHOD /path?query -> STATUS". Lock it while reading.</summary>
        public static readonly List<string> Log = new List<string>();

        public static int Port { get; private set; }
        public static string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
        public static bool Maintenance { get; set; }

        static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static HttpListener listener;
        static string folder;
        static int gameServerPort;
        static string zone;
        static long idVideoGame;
        static bool showPubli;

        public static void Start(string dataFolder)
        {
            Stop();
            folder = Path.Combine(dataFolder, "backend");
            JsonObject settings = ReadJson(Path.Combine(folder, "backend.json")) as JsonObject ?? new JsonObject();
            JsonObject gameServer = ReadJson(Path.Combine(dataFolder, "gameserver.json")) as JsonObject ?? new JsonObject();
            Port = (int)GetLong(settings, "port", DefaultPort);
            gameServerPort = (int)GetLong(gameServer, "port", DefaultGameServerPort);
            zone = GetString(gameServer, "zone", null) ?? GetString(settings, "zone", "Game");
            idVideoGame = GetLong(settings, "idVideoGame", 1);
            showPubli = GetBool(settings, "showPubli", false);
            Maintenance = GetBool(settings, "maintenance", false);
            LoadAccounts(Path.Combine(folder, "accounts.json"));
            lock (Log)
                Log.Clear();

            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Prefixes.Add("http://localhost:" + Port + "/");
            listener.Start();
            Console.WriteLine("[backend] listening on " + BaseUrl + " (data " + folder + ")");
            HttpListener current = listener;
            Task.Run(() => Accept(current));
        }

        public static void Stop()
        {
            if (listener == null)
                return;
            try
            {
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            listener = null;
        }

        static async Task Accept(HttpListener current)
        {
            while (current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await current.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        /// <summary>A reply: status, content type and body.</summary>
        class Reply
        {
            public int Status = 200;
            public string ContentType = "application/json; charset=utf-8";
            public byte[] Body;

            public static Reply Json(JsonNode node) { return Text(node.ToJsonString(JsonOptions), "application/json; charset=utf-8"); }
            public static Reply Text(string text, string type) { return new Reply { ContentType = type, Body = Encoding.UTF8.GetBytes(text) }; }
            public static Reply NotFound() { return new Reply { Status = 404, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes("Not found") }; }
        }

        static void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string query = request.Url.Query.TrimStart('?');
            Dictionary<string, string> values = ParseParams(query);
            Reply reply;
            try
            {
                if (request.HasEntityBody)
                {
                    byte[] body;
                    using (var memory = new MemoryStream())
                    {
                        request.InputStream.CopyTo(memory);
                        body = memory.ToArray();
                    }
                    foreach (var pair in ParseBody(request.ContentType, body))
                        values[pair.Key] = pair.Value;
                }
                reply = Route(request.HttpMethod, path, values) ?? Reply.NotFound();
            }
            catch (Exception e)
            {
                Console.WriteLine("[backend] error on " + path + ": " + e);
                reply = new Reply { Status = 500, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(e.Message) };
            }

            string line = request.HttpMethod + " " + path + (query.Length > 0 ? "?" + HidePassword(query) : string.Empty) + " -> " + reply.Status;
            lock (Log)
                Log.Add(line);
            Console.WriteLine("[backend] " + line);

            try
            {
                HttpListenerResponse response = context.Response;
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        /// <summary>The reply to a request, or null for an unknown path (404).</summary>
        static Reply Route(string method, string path, Dictionary<string, string> values)
        {
            string[] s = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < s.Length; i++)
                s[i] = Uri.UnescapeDataString(s[i]);
            bool get = method == "GET";
            bool post = method == "POST";

            if (s.Length == 0)
                return null;
            if (get && s[0] == "static")
                return StaticFile(string.Join("/", s, 1, s.Length - 1));

            if (get && Is(s, "facebook", "game", "token") && s.Length == 5)
                return Reply.Json(Credentials(FacebookAccount(s[3], Get(values, "talsavikToken")), values));
            if (get && Is(s, "facebook", "game") && s.Length == 5 && s[3] == "deviceProperty")
                return DeviceProperties();
            if (get && Is(s, "facebook", "game") && s.Length == 4 && s[3] == "sfsConfig.xml")
                return SfsConfig();

            if (get && Is(s, "home", "game", "otherGames") && s.Length == 3)
                return JsonFile("otherGames.json", "[]");
            if (get && Is(s, "home", "game") && s.Length == 4 && s[3] == "maintenance")
                return Reply.Json(new JsonObject { ["maintenance"] = Maintenance });

            if (get && Is(s, "api", "platform", "logout") && s.Length == 3)
                return Reply.Json(Logout(Get(values, "talsavikToken")));
            if (get && Is(s, "api", "platform") && s.Length == 5)
            {
                switch (s[2])
                {
                    case "status": return Reply.Json(Status(values));
                    case "login": return Reply.Json(Login(values));
                    case "register": return Reply.Json(Register(values));
                    case "recover": return Reply.Json(Recover(Get(values, "email")));
                }
                return null;
            }
            if (post && Is(s, "api", "google", "login", "token") && s.Length == 6)
                return Reply.Json(Credentials(GoogleAccount(Get(values, "id_token"), Get(values, "talsavikToken")), values));

            if (get && Is(s, "api", "translations", "unity") && s.Length == 5 && s[4] == "lastUpdate")
                return LastUpdate(s[3]);
            if (get && Is(s, "api", "translations") && s.Length == 4 && s[3].EndsWith(".properties"))
                return Translation(s[3].Substring(0, s[3].Length - ".properties".Length));

            if (get && Is(s, "api", "payment") && s.Length == 5 && s[4] == "devicePayments")
                return JsonFile("devicePayments.json", null);
            if (post && Is(s, "api", "payment", "android") && s.Length == 6 && s[4] == "confirm")
                return Reply.Json(NotConfirmed());
            if (post && Is(s, "api", "payment", "itunes") && s.Length == 4)
                return Reply.Json(NotConfirmed());

            if (post && Is(s, "api", "amazonSNS", "createEndPoint") && s.Length == 4)
                return Reply.Json(new JsonObject
                {
                    ["success"] = "true",
                    ["endPointArn"] = "arn:standin:sns:" + s[3] + ":" + Get(values, "deviceToken"),
                    ["uid"] = Get(values, "idUser") ?? "0"
                });
            if (get && Is(s, "api", "mailing", "pushNotification", "callback") && s.Length == 4)
                return Reply.Json(new JsonObject { ["success"] = true });
            if (get && Is(s, "api", "social", "friends"))
                return SocialFriends(s);
            if (post && Is(s, "api", "push", "action"))
                return Reply.Json(new JsonObject { ["success"] = true });

            return null;
        }

        static bool Is(string[] segments, params string[] start)
        {
            if (segments.Length < start.Length)
                return false;
            for (int i = 0; i < start.Length; i++)
                if (segments[i] != start[i])
                    return false;
            return true;
        }

        static JsonObject NotConfirmed()
        {
            return new JsonObject { ["consume"] = false, ["error"] = "Receipt not confirmed (stand-in backend)" };
        }

        static Reply DeviceProperties()
        {
            JsonArray list = ReadJson(Path.Combine(folder, "deviceProperty.json")) as JsonArray ?? new JsonArray();
            foreach (JsonNode entry in list)
            {
                JsonObject property = entry as JsonObject;
                JsonNode value = property == null ? null : property["value"];
                // The game reads each value as a string of JSON.
                if (value != null && !(value is JsonValue && value.GetValueKind() == System.Text.Json.JsonValueKind.String))
                    property["value"] = value.ToJsonString(JsonOptions);
            }
            return Reply.Text(list.ToJsonString(JsonOptions).Replace("$BACKEND", BaseUrl), "application/json; charset=utf-8");
        }

        static Reply SfsConfig()
        {
            string xml = Maintenance
                ? "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<SmartFoxConfig>\n  <maintenance>true</maintenance>\n</SmartFoxConfig>\n"
                : "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<SmartFoxConfig>\n  <ip>127.0.0.1</ip>\n  <port>" + gameServerPort + "</port>\n  <zone>" + System.Security.SecurityElement.Escape(zone) + "</zone>\n</SmartFoxConfig>\n";
            return Reply.Text(xml, "text/xml; charset=utf-8");
        }

        static Reply JsonFile(string name, string missing)
        {
            string file = Path.Combine(folder, name);
            if (!File.Exists(file))
                return missing == null ? Reply.NotFound() : Reply.Text(missing, "application/json; charset=utf-8");
            return Reply.Text(File.ReadAllText(file).Replace("$BACKEND", BaseUrl), "application/json; charset=utf-8");
        }

        static string TranslationFile(string name)
        {
            if (name.IndexOfAny(new[] { '/', '\\' }) >= 0 || name.Contains(".."))
                return null;
            string file = Path.Combine(folder, "translations", name + ".properties");
            return File.Exists(file) ? file : null;
        }

        static Reply Translation(string name)
        {
            string file = TranslationFile(name);
            return file == null ? Reply.NotFound() : Reply.Text(File.ReadAllText(file), "text/plain; charset=utf-8");
        }

        static Reply LastUpdate(string name)
        {
            string file = TranslationFile(name);
            if (file == null)
                return Reply.NotFound();
            foreach (string line in File.ReadAllLines(file))
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("__LAST_UPDATE__"))
                {
                    string rest = trimmed.Substring("__LAST_UPDATE__".Length).TrimStart(' ', '\t', '=', ':');
                    return Reply.Text(rest.Trim(), "text/plain; charset=utf-8");
                }
            }
            return Reply.Text("0", "text/plain; charset=utf-8");
        }

        static Reply StaticFile(string relative)
        {
            string root = Path.GetFullPath(Path.Combine(folder, "static"));
            string file = Path.GetFullPath(Path.Combine(root, relative));
            if (!file.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(file))
                return Reply.NotFound();
            string type;
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png": type = "image/png"; break;
                case ".jpg": case ".jpeg": type = "image/jpeg"; break;
                case ".json": type = "application/json; charset=utf-8"; break;
                case ".txt": case ".properties": type = "text/plain; charset=utf-8"; break;
                default: type = "application/octet-stream"; break;
            }
            return new Reply { ContentType = type, Body = File.ReadAllBytes(file) };
        }

        // ### Requests' values

        static string Get(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>Parses "a=1&amp;b=x+y" (a query or a url-encoded form); '+' is a space.</summary>
        static Dictionary<string, string> ParseParams(string text)
        {
            var values = new Dictionary<string, string>();
            foreach (string part in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = part.IndexOf('=');
                string key = equals < 0 ? part : part.Substring(0, equals);
                string value = equals < 0 ? string.Empty : part.Substring(equals + 1);
                values[Unescape(key)] = Unescape(value);
            }
            return values;
        }

        static string Unescape(string text)
        {
            try
            {
                return Uri.UnescapeDataString(text.Replace('+', ' '));
            }
            catch (Exception)
            {
                return text;
            }
        }

        /// <summary>The fields of a url-encoded or multipart form; other bodies give none.</summary>
        static Dictionary<string, string> ParseBody(string contentType, byte[] body)
        {
            contentType = contentType ?? string.Empty;
            if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                return ParseParams(Encoding.UTF8.GetString(body));
            var fields = new Dictionary<string, string>();
            int at = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (!contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) || at < 0)
                return fields;
            string boundary = "--" + contentType.Substring(at + "boundary=".Length).Trim('"', ' ');
            string text = Encoding.UTF8.GetString(body);
            foreach (string part in text.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headersEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headersEnd < 0)
                    continue;
                string headers = part.Substring(0, headersEnd);
                int nameAt = headers.IndexOf("; name=", StringComparison.OrdinalIgnoreCase);
                if (nameAt < 0)
                    continue;
                string name = headers.Substring(nameAt + "; name=".Length);
                int nameEnd = name.IndexOfAny(new[] { ';', '\r', '\n' });
                name = (nameEnd < 0 ? name : name.Substring(0, nameEnd)).Trim().Trim('"');
                string value = part.Substring(headersEnd + 4);
                if (value.EndsWith("\r\n"))
                    value = value.Substring(0, value.Length - 2);
                fields[name] = value;
            }
            return fields;
        }

        static string HidePassword(string query)
        {
            var parts = query.Split('&');
            for (int i = 0; i < parts.Length; i++)
                if (parts[i].StartsWith("password="))
                    parts[i] = "password=<hidden>";
            return string.Join("&", parts);
        }

        // ### Data folder's JSON

        static JsonNode ReadJson(string file)
        {
            if (!File.Exists(file))
                return null;
            return JsonNode.Parse(File.ReadAllText(file), null, new System.Text.Json.JsonDocumentOptions { CommentHandling = System.Text.Json.JsonCommentHandling.Skip, AllowTrailingCommas = true });
        }

        static long GetLong(JsonObject json, string key, long missing)
        {
            JsonNode node = json == null ? null : json[key];
            return node == null ? missing : node.GetValue<long>();
        }

        static string GetString(JsonObject json, string key, string missing)
        {
            JsonNode node = json == null ? null : json[key];
            if (node == null)
                return missing;
            return node.GetValueKind() == System.Text.Json.JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString(JsonOptions);
        }

        static bool GetBool(JsonObject json, string key, bool missing)
        {
            JsonNode node = json == null ? null : json[key];
            return node == null ? missing : node.GetValue<bool>();
        }
    }
}
