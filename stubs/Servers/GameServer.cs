// Stand-in game server (in place of the SmartFox 2X server and the game's server extension): a plain
// TCP server on 127.0.0.1 that answers the stub SmartFox client (stubs/Sfs2X) from a data folder.
//
// Wire format: one JSON object per line, as described at the top of stubs/Sfs2X/SmartFox.cs.
// SFS data (login "params"/"data", extension "params", user and room "vars") is JSON in the
// client's typed form: an object whose values are each {"t": TYPE, "v": VALUE}, TYPE one of null,
// bool, byte, short, int, long, float, double, string, bytes (base64), short[], int[], long[],
// float[], double[], string[], object (VALUE an object of typed values), array (VALUE an array of
// typed values). A plain JSON value is also accepted and typed after its form (whole number int,
// other number double, text string, true/false bool, object, array), so data files only need
// {"t","v"} where the client reads another type (long, short, byte, int[], ...). The server passes
// these values through untouched.
//
// Data folder:
//   gameserver.json:
//   {
//     "port": 19933,                      (0 takes a free port; see GameServer.Port)
//     "loginData": { typed SFS data },    (the LOGIN event's "data" for every user)
//     "users": {                          (by login name; "*" is used for any other name)
//       "test@example.com": {
//         "id": 1, "name": "Tester", "privilegeId": 0,
//         "vars": { typed SFS data },     (user variables, sent with the login and as a
//                                           user variables update right after it)
//         "loginData": { .. },            (optional, replaces the common loginData)
//         "loginError": { "errorCode": 3, "errorMessage": "..." }   (optional: login fails)
//       }
//     },
//     "rooms": [ { "id": 1, "name": "Lobby", "groupId": "lobby", "isGame": false,
//                  "maxUsers": 500, "vars": { typed SFS data }, "users": [ USER, .. ] } ]
//   }
//   replies/CMD.json: the replies to the extension request CMD, a list (or one reply):
//     {"cmd": C, "params": {..}}   an extension response (C defaults to CMD)
//     {"room": NAME}               a room join of that room of gameserver.json
//     {"roomVars": {..}}           a room variables update of the client's room
//     {"userVars": {..}}           a user variables update of the client's user
//     {"e": ...}                   any message of the wire format, sent as it is
//     {"wait": SECONDS}            a pause before the next reply (as a rival's move comes later)
//   A command with no replies file gets no answer, nor does one from a client not logged in. In a reply, the text "$now" as a value is
//   replaced by the current time in Unix milliseconds (e.g. {"t": "long", "v": "$now"}), and
//   "$now+N" by that time plus N milliseconds.
//
// Every request is logged as one line, to stdout and to GameServer.Log (cleared at Start): "login NAME ZONE
// {params}", "logout", "ext CMD {params}" (params as plain JSON), "subscribe GROUP",
// "unsubscribe GROUP". GameServer.Push sends a scripted reply (same forms as above) to every
// logged-in client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Servers
{
    public static class GameServer
    {
        public const int DefaultPort = 19933;

        private static readonly List<string> log = new List<string>();
        private static readonly List<Client> clients = new List<Client>();
        private static TcpListener listener;
        private static string folder;
        private static JsonObject config;
        private static int nextUserId = 1000;

        /// <summary>The port listened on (after Start).</summary>
        public static int Port { get; private set; }

        /// <summary>A copy of the request log lines so far.</summary>
        public static List<string> Log
        {
            get
            {
                lock (log)
                    return new List<string>(log);
            }
        }

        public static void ClearLog()
        {
            lock (log)
                log.Clear();
        }

        public static void Start(string dataFolder)
        {
            Stop();
            ClearLog();
            folder = dataFolder;
            string configPath = Path.Combine(dataFolder, "gameserver.json");
            config = File.Exists(configPath) ? JsonNode.Parse(File.ReadAllText(configPath)).AsObject() : new JsonObject();
            int port = config["port"] != null ? config["port"].GetValue<int>() : DefaultPort;

            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            TcpListener current = listener;
            Thread thread = new Thread(() => Accept(current));
            thread.IsBackground = true;
            thread.Name = "GameServer accept";
            thread.Start();
            Console.WriteLine("[gameserver] listening on 127.0.0.1:" + Port + " (data: " + dataFolder + ")");
        }

        public static void Stop()
        {
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
            lock (clients)
            {
                foreach (Client client in clients)
                    client.Tcp.Close();
                clients.Clear();
            }
        }

        /// <summary>Closes every client's connection, as a lost network does; the server keeps listening.</summary>
        public static void DropClients()
        {
            lock (clients)
            {
                foreach (Client client in clients)
                    client.Tcp.Close();
                clients.Clear();
            }
            AddLog("drop");
        }

        /// <summary>
        /// Sends a reply (the forms of replies/CMD.json, or a list of them) to every logged-in
        /// client; gives the number of clients reached.
        /// </summary>
        public static int Push(string json)
        {
            JsonNode node = JsonNode.Parse(json);
            List<Client> targets;
            lock (clients)
                targets = clients.FindAll(c => c.User != null);
            foreach (Client client in targets)
                SendReplies(client, node, null);
            AddLog("push " + node.ToJsonString());
            return targets.Count;
        }

        private class Client
        {
            public TcpClient Tcp;
            public Stream Stream;
            public JsonObject User;
            public int RoomId = -1;
        }

        private static void Accept(TcpListener current)
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = current.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Client client = new Client() { Tcp = tcp, Stream = tcp.GetStream() };
                lock (clients)
                    clients.Add(client);
                Thread thread = new Thread(() => Serve(client));
                thread.IsBackground = true;
                thread.Name = "GameServer client";
                thread.Start();
            }
        }

        private static void Serve(Client client)
        {
            try
            {
                StreamReader reader = new StreamReader(client.Stream, new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                        continue;
                    try
                    {
                        Handle(client, JsonNode.Parse(line).AsObject());
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[gameserver] bad request: " + e.Message + ": " + line);
                    }
                }
            }
            catch (Exception)
            {
            }
            client.Tcp.Close();
            lock (clients)
                clients.Remove(client);
        }

        private static void Handle(Client client, JsonObject request)
        {
            string op = Text(request, "op");
            switch (op)
            {
            case "login":
                AddLog("login " + Text(request, "user") + " " + Text(request, "zone") + " " + Plain(request["params"]));
                Login(client, Text(request, "user"), Text(request, "zone"));
                break;
            case "logout":
                AddLog("logout");
                client.User = null;
                client.RoomId = -1;
                Send(client, new JsonObject() { ["e"] = "logout" });
                break;
            case "ext":
                {
                    string cmd = Text(request, "cmd");
                    AddLog("ext " + cmd + " " + Plain(request["params"]));
                    string path = Path.Combine(folder, "replies", cmd + ".json");
                    if (client.User != null && File.Exists(path))
                        SendReplies(client, JsonNode.Parse(File.ReadAllText(path)), cmd);
                    break;
                }
            case "subscribe":
                AddLog("subscribe " + Text(request, "group"));
                Send(client, new JsonObject() { ["e"] = "groupSubscribe", ["group"] = Text(request, "group") });
                break;
            case "unsubscribe":
                AddLog("unsubscribe " + Text(request, "group"));
                Send(client, new JsonObject() { ["e"] = "groupUnsubscribe", ["group"] = Text(request, "group") });
                break;
            case "ping":
                Send(client, new JsonObject() { ["e"] = "pong" });
                break;
            default:
                Console.WriteLine("[gameserver] unknown request: " + request.ToJsonString());
                break;
            }
        }

        private static void Login(Client client, string name, string zone)
        {
            JsonObject users = config["users"] as JsonObject;
            JsonObject entry = null;
            if (users != null)
                entry = (users[name ?? string.Empty] ?? users["*"]) as JsonObject;
            if (entry == null)
            {
                Send(client, new JsonObject() { ["e"] = "loginError", ["errorCode"] = 2, ["errorMessage"] = "Unknown user: " + name });
                return;
            }
            JsonObject error = entry["loginError"] as JsonObject;
            if (error != null)
            {
                JsonObject message = error.DeepClone().AsObject();
                message["e"] = "loginError";
                Send(client, message);
                return;
            }

            JsonObject user = new JsonObject();
            user["id"] = entry["id"] != null ? entry["id"].DeepClone() : JsonValue.Create(Interlocked.Increment(ref nextUserId));
            user["name"] = entry["name"] != null ? entry["name"].DeepClone() : JsonValue.Create(name);
            user["privilegeId"] = entry["privilegeId"] != null ? entry["privilegeId"].DeepClone() : JsonValue.Create(0);
            user["vars"] = entry["vars"] != null ? entry["vars"].DeepClone() : new JsonObject();
            client.User = user;
            client.RoomId = -1;

            JsonNode data = entry["loginData"] ?? config["loginData"];
            Send(client, new JsonObject()
            {
                ["e"] = "login",
                ["zone"] = zone,
                ["user"] = user.DeepClone(),
                ["data"] = data != null ? data.DeepClone() : new JsonObject()
            });
            Send(client, new JsonObject() { ["e"] = "userVars", ["vars"] = user["vars"].DeepClone() });
        }

        private static void SendReplies(Client client, JsonNode replies, string cmd)
        {
            JsonArray list = replies as JsonArray;
            if (list == null)
            {
                SendReply(client, replies.AsObject(), cmd);
                return;
            }
            foreach (JsonNode reply in list)
                SendReply(client, reply.AsObject(), cmd);
        }

        private static void SendReply(Client client, JsonObject reply, string cmd)
        {
            reply = WithNow(reply).AsObject();
            if (reply["e"] != null)
            {
                Send(client, reply.DeepClone().AsObject());
            }
            else if (reply["wait"] != null)
            {
                Thread.Sleep((int)(reply["wait"].GetValue<double>() * 1000));
            }
            else if (reply["room"] != null)
            {
                JsonObject room = reply["room"] is JsonObject ? reply["room"].DeepClone().AsObject() : FindRoom(Text(reply, "room"));
                if (room == null)
                {
                    Send(client, new JsonObject() { ["e"] = "roomJoinError", ["errorCode"] = 19, ["errorMessage"] = "No room " + Text(reply, "room") });
                    return;
                }
                JsonArray users = room["users"] as JsonArray;
                if (users == null)
                    room["users"] = users = new JsonArray();
                if (client.User != null)
                    users.Add(client.User.DeepClone());
                client.RoomId = room["id"] != null ? room["id"].GetValue<int>() : 0;
                Send(client, new JsonObject() { ["e"] = "roomJoin", ["room"] = room });
            }
            else if (reply["roomVars"] != null)
            {
                Send(client, new JsonObject() { ["e"] = "roomVars", ["room"] = client.RoomId, ["vars"] = reply["roomVars"].DeepClone() });
            }
            else if (reply["userVars"] != null)
            {
                // Kept on the user, so a later room join lists the user with them.
                JsonObject vars = client.User != null ? client.User["vars"] as JsonObject : null;
                if (vars != null && reply["userVars"] is JsonObject)
                {
                    foreach (KeyValuePair<string, JsonNode> pair in reply["userVars"].AsObject())
                        vars[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
                }
                Send(client, new JsonObject() { ["e"] = "userVars", ["vars"] = reply["userVars"].DeepClone() });
            }
            else
            {
                string name = Text(reply, "cmd") ?? cmd;
                JsonNode parameters = reply["params"];
                Send(client, new JsonObject()
                {
                    ["e"] = "ext",
                    ["cmd"] = name,
                    ["params"] = parameters != null ? parameters.DeepClone() : new JsonObject(),
                    ["room"] = client.RoomId
                });
            }
        }

        /// <summary>A copy of node where each "$now" text is the current time in Unix milliseconds.</summary>
        private static JsonNode WithNow(JsonNode node)
        {
            JsonObject obj = node as JsonObject;
            if (obj != null)
            {
                JsonObject result = new JsonObject();
                foreach (KeyValuePair<string, JsonNode> pair in obj)
                    result[pair.Key] = WithNow(pair.Value);
                return result;
            }
            JsonArray array = node as JsonArray;
            if (array != null)
            {
                JsonArray result = new JsonArray();
                foreach (JsonNode item in array)
                    result.Add(WithNow(item));
                return result;
            }
            string text;
            if (node is JsonValue && ((JsonValue)node).TryGetValue(out text) && (text == "$now" || text.StartsWith("$now+")))
                return JsonValue.Create(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + (text == "$now" ? 0 : long.Parse(text.Substring(5))));
            return node == null ? null : node.DeepClone();
        }

        private static JsonObject FindRoom(string name)
        {
            JsonArray rooms = config["rooms"] as JsonArray;
            if (rooms != null)
            {
                foreach (JsonNode room in rooms)
                {
                    if (room is JsonObject && Text(room.AsObject(), "name") == name)
                        return room.DeepClone().AsObject();
                }
            }
            return null;
        }

        private static void Send(Client client, JsonObject message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message.ToJsonString() + "\n");
            try
            {
                lock (client)
                    client.Stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine("[gameserver] send failed: " + e.Message);
            }
        }

        private static void AddLog(string line)
        {
            lock (log)
                log.Add(line);
            Console.WriteLine("[gameserver] " + line);
        }

        private static string Text(JsonObject obj, string name)
        {
            JsonValue value = obj[name] as JsonValue;
            string text;
            return value != null && value.TryGetValue(out text) ? text : null;
        }

        /// <summary>Typed SFS data as plain JSON ({"t":..,"v":V} gives V), for the log.</summary>
        private static string Plain(JsonNode node)
        {
            JsonNode plain = Untype(node);
            return plain == null ? "{}" : plain.ToJsonString();
        }

        private static JsonNode Untype(JsonNode node)
        {
            JsonObject obj = node as JsonObject;
            if (obj != null)
            {
                string type = obj.Count == 2 ? Text(obj, "t") : null;
                if (type != null && obj.ContainsKey("v"))
                    return Untype(obj["v"]);
                JsonObject result = new JsonObject();
                foreach (KeyValuePair<string, JsonNode> pair in obj)
                    result[pair.Key] = Untype(pair.Value);
                return result;
            }
            JsonArray array = node as JsonArray;
            if (array != null)
            {
                JsonArray result = new JsonArray();
                foreach (JsonNode item in array)
                    result.Add(Untype(item));
                return result;
            }
            return node == null ? null : node.DeepClone();
        }
    }
}
