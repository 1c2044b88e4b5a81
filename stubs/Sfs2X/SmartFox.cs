// Stand-in for the SmartFox 2X client (Sfs2X): SmartFox, the client of the game server, speaking a
// plain line-based JSON protocol over TCP to the stand-in game server (stubs/Servers/GameServer.cs).
//
// Wire format: one JSON object per line, UTF-8, "\n" ended. SFS data ("params", "data", "vars")
// is in the typed form of SFSJson: {key: {"t": TYPE, "v": VALUE}, ...}.
// Client -> server:
//   {"op":"login","user":NAME,"password":PASS,"zone":ZONE,"params":{..}}
//   {"op":"logout"}
//   {"op":"ext","cmd":CMD,"params":{..},"room":ROOM_ID or -1}
//   {"op":"subscribe","group":GROUP}    {"op":"unsubscribe","group":GROUP}
//   {"op":"ping"}
// Server -> client ("e" names the event; ROOM_ID / USER_ID left out mean the last joined room / myself):
//   {"e":"login","zone":ZONE,"user":USER,"data":{..}}
//   {"e":"loginError","errorCode":N,"errorMessage":TEXT}
//   {"e":"logout"}
//   {"e":"ext","cmd":CMD,"params":{..},"room":ROOM_ID}
//   {"e":"roomJoin","room":ROOM}
//   {"e":"roomJoinError","errorCode":N,"errorMessage":TEXT}
//   {"e":"roomVars","room":ROOM_ID,"vars":{..}}        (a null value removes the variable)
//   {"e":"userVars","user":USER_ID,"vars":{..}}
//   {"e":"userEnter","room":ROOM_ID,"user":USER}       {"e":"userExit","room":ROOM_ID,"user":USER_ID}
//   {"e":"groupSubscribe","group":GROUP}               {"e":"groupUnsubscribe","group":GROUP}
//   {"e":"admin","message":TEXT,"data":{..}}
//   {"e":"pong"}
//   USER = {"id":N,"name":TEXT,"privilegeId":N,"vars":{..}}
//   ROOM = {"id":N,"name":TEXT,"groupId":TEXT,"isGame":BOOL,"maxUsers":N,"vars":{..},"users":[USER,..]}
//
// Connect, reading and the lag monitor run on background threads; they only queue work.
// ProcessEvents runs the queue on the caller's thread: state changes (MySelf, rooms, variables)
// and event listeners happen there, in the order the server sent them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Managers;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
    public class SmartFox
    {
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
        private readonly Dictionary<LogLevel, EventListenerDelegate> logListeners = new Dictionary<LogLevel, EventListenerDelegate>();
        private readonly Dictionary<int, SFSUser> users = new Dictionary<int, SFSUser>();
        private Connection connection;
        private string pendingZone;

        public SmartFox()
        {
            RoomManager = new SFSRoomManager();
            SocketClient = new SocketClient();
        }

        public SmartFox(bool debug) : this()
        {
            Debug = debug;
        }

        public string Version
        {
            // Fixed here, while the real client reports its own API version.
            get { return "2.0-standin"; }
        }

        /// <summary>When set, each message sent and received is logged at LogLevel.DEBUG.</summary>
        public bool Debug { get; set; }

        public string ConnectionMode
        {
            // Always "socket" here, since this stub only connects over a TCP socket; the real
            // client can also run over an HTTP tunnel (BlueBox) and then reports that mode.
            get { return "socket"; }
        }

        public string CurrentIp { get; private set; }

        public int CurrentPort { get; private set; }

        public string CurrentZone { get; private set; }

        public bool IsConnected { get; private set; }

        public bool IsConnecting { get; private set; }

        public User MySelf { get; private set; }

        public Room LastJoinedRoom { get; private set; }

        public SFSRoomManager RoomManager { get; private set; }

        public SocketClient SocketClient { get; private set; }

        public LagMonitor LagMonitor { get; private set; }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            EventListenerDelegate current;
            listeners.TryGetValue(eventType, out current);
            listeners[eventType] = current + listener;
        }

        public void RemoveAllEventListeners()
        {
            listeners.Clear();
        }

        /// <summary>The listener gets the log messages of that level (Params "message").</summary>
        public void AddLogListener(LogLevel logLevel, EventListenerDelegate listener)
        {
            EventListenerDelegate current;
            logListeners.TryGetValue(logLevel, out current);
            logListeners[logLevel] = current + listener;
        }

        public void Connect(string host, int port)
        {
            if (IsConnected || IsConnecting)
            {
                Log(LogLevel.WARN, "Connect: already connected or connecting");
                return;
            }
            IsConnecting = true;
            CurrentIp = host;
            CurrentPort = port;
            Connection conn = new Connection();
            connection = conn;
            Thread thread = new Thread(() => Run(conn, host, port));
            thread.IsBackground = true;
            thread.Name = "SmartFox " + host + ":" + port;
            thread.Start();
        }

        /// <summary>Closes the connection; CONNECTION_LOST follows with reason "manual".</summary>
        public void Disconnect()
        {
            Close("manual");
        }

        /// <summary>Drops the connection as a network failure would; CONNECTION_LOST follows with reason "unknown".</summary>
        public void KillConnection()
        {
            Close("unknown");
        }

        public void Send(IRequest request)
        {
            Connection conn = connection;
            BaseRequest baseRequest = request as BaseRequest;
            if (conn == null || conn.Stream == null || baseRequest == null)
            {
                Log(LogLevel.WARN, "Send: not connected, dropped " + request);
                return;
            }
            LoginRequest login = request as LoginRequest;
            if (login != null)
                pendingZone = login.ZoneName;
            WriteLine(conn, baseRequest.Write);
        }

        /// <summary>Runs the queued events on the caller's thread, in order.</summary>
        public void ProcessEvents()
        {
            // One at a time: an exception of a listener reaches the caller and the rest stays
            // queued for the next call.
            while (true)
            {
                Action next;
                lock (queue)
                {
                    if (queue.Count == 0)
                        return;
                    next = queue.Dequeue();
                }
                next();
            }
        }

        public void EnableLagMonitor(bool enabled, int interval = 4, int queueSize = 10)
        {
            if (enabled)
            {
                if (LagMonitor != null)
                    LagMonitor.Stop();
                LagMonitor = new LagMonitor(SendPing, interval, queueSize);
                LagMonitor.Start();
            }
            else if (LagMonitor != null)
            {
                LagMonitor.Stop();
            }
        }

        // ### Connection (background threads)

        private class Connection
        {
            public TcpClient Client = new TcpClient();
            public NetworkStream Stream;
            public volatile string CloseReason;
        }

        private void Run(Connection conn, string host, int port)
        {
            try
            {
                conn.Client.NoDelay = true;
                conn.Client.Connect(host, port);
                conn.Stream = conn.Client.GetStream();
            }
            catch (Exception e)
            {
                Enqueue(() => OnConnectFailed(conn, e.Message));
                return;
            }
            Enqueue(() => OnConnected(conn));

            try
            {
                StreamReader reader = new StreamReader(conn.Stream, new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                        continue;
                    JsonElement message;
                    try
                    {
                        using (JsonDocument doc = JsonDocument.Parse(line))
                            message = doc.RootElement.Clone();
                    }
                    catch (JsonException e)
                    {
                        Log(LogLevel.WARN, "Bad message from server: " + e.Message + ": " + line);
                        continue;
                    }
                    if (Debug)
                        Log(LogLevel.DEBUG, "[<-] " + line);
                    Enqueue(() => OnMessage(conn, message));
                }
            }
            catch (Exception e)
            {
                if (conn.CloseReason == null)
                {
                    Log(LogLevel.WARN, "Socket error: " + e.Message);
                    string text = e.Message;
                    Enqueue(() => Dispatch(conn, SFSEvent.SOCKET_ERROR, new Hashtable() { { "errorMessage", text } }));
                }
            }
            string reason = conn.CloseReason ?? "unknown";
            conn.Client.Close();
            Enqueue(() => OnConnectionClosed(conn, reason));
        }

        private void Close(string reason)
        {
            Connection conn = connection;
            if (conn == null)
                return;
            if (conn.CloseReason == null)
                conn.CloseReason = reason;
            conn.Client.Close();
        }

        private void SendPing()
        {
            Connection conn = connection;
            if (conn != null && conn.Stream != null)
                WriteLine(conn, w => w.WriteString("op", "ping"));
        }

        private void WriteLine(Connection conn, Action<Utf8JsonWriter> write)
        {
            MemoryStream buffer = new MemoryStream();
            using (Utf8JsonWriter writer = new Utf8JsonWriter(buffer, new JsonWriterOptions() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                writer.WriteStartObject();
                write(writer);
                writer.WriteEndObject();
            }
            buffer.WriteByte((byte)'\n');
            byte[] bytes = buffer.ToArray();
            if (Debug)
                Log(LogLevel.DEBUG, "[->] " + Encoding.UTF8.GetString(bytes, 0, bytes.Length - 1));
            try
            {
                lock (conn)
                    conn.Stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                // The reader thread sees the broken connection and raises CONNECTION_LOST.
                Log(LogLevel.WARN, "Send failed: " + e.Message);
            }
        }

        private void Enqueue(Action action)
        {
            lock (queue)
                queue.Enqueue(action);
        }

        private void Log(LogLevel level, string message)
        {
            Enqueue(() =>
            {
                EventListenerDelegate listener;
                if (logListeners.TryGetValue(level, out listener) && listener != null)
                    listener(new BaseEvent("log" + level, new Hashtable() { { "message", message } }));
            });
        }

        // ### Events (caller's thread)

        private void Dispatch(Connection conn, string type, Hashtable parameters)
        {
            if (conn != connection)
                return;
            EventListenerDelegate listener;
            if (listeners.TryGetValue(type, out listener) && listener != null)
                listener(new SFSEvent(type, parameters));
        }

        private void OnConnectFailed(Connection conn, string error)
        {
            if (conn != connection)
                return;
            IsConnecting = false;
            Dispatch(conn, SFSEvent.CONNECTION, new Hashtable() { { "success", false }, { "errorMessage", error } });
            connection = null;
        }

        private void OnConnected(Connection conn)
        {
            if (conn != connection)
                return;
            IsConnecting = false;
            IsConnected = true;
            Dispatch(conn, SFSEvent.CONNECTION, new Hashtable() { { "success", true } });
        }

        private void OnConnectionClosed(Connection conn, string reason)
        {
            if (conn != connection)
                return;
            Reset();
            Dispatch(conn, SFSEvent.CONNECTION_LOST, new Hashtable() { { "reason", reason } });
            connection = null;
        }

        private void Reset()
        {
            IsConnected = false;
            IsConnecting = false;
            MySelf = null;
            LastJoinedRoom = null;
            RoomManager = new SFSRoomManager();
            users.Clear();
            if (LagMonitor != null)
                LagMonitor.Stop();
        }

        private void OnMessage(Connection conn, JsonElement message)
        {
            if (conn != connection)
                return;
            string type = Text(message, "e");
            switch (type)
            {
            case "login":
                {
                    SFSUser me = ReadUser(Member(message, "user"));
                    me.IsItMe = true;
                    MySelf = me;
                    CurrentZone = Text(message, "zone") ?? pendingZone;
                    Dispatch(conn, SFSEvent.LOGIN, new Hashtable() { { "user", me }, { "data", SFSJson.ReadObject(Member(message, "data")) } });
                    break;
                }
            case "loginError":
                Dispatch(conn, SFSEvent.LOGIN_ERROR, ErrorParams(message));
                break;
            case "logout":
                MySelf = null;
                LastJoinedRoom = null;
                RoomManager = new SFSRoomManager();
                users.Clear();
                Dispatch(conn, SFSEvent.LOGOUT, new Hashtable() { { "zoneName", CurrentZone } });
                break;
            case "ext":
                {
                    Hashtable parameters = new Hashtable() { { "cmd", Text(message, "cmd") }, { "params", SFSJson.ReadObject(Member(message, "params")) } };
                    Room room = RoomManager.GetRoomById(Number(message, "room", -1));
                    if (room != null)
                        parameters["room"] = room;
                    Dispatch(conn, SFSEvent.EXTENSION_RESPONSE, parameters);
                    break;
                }
            case "roomJoin":
                {
                    SFSRoom room = ReadRoom(Member(message, "room"));
                    RoomManager.AddRoom(room);
                    LastJoinedRoom = room;
                    Dispatch(conn, SFSEvent.ROOM_JOIN, new Hashtable() { { "room", room } });
                    break;
                }
            case "roomJoinError":
                Dispatch(conn, SFSEvent.ROOM_JOIN_ERROR, ErrorParams(message));
                break;
            case "roomVars":
                {
                    SFSRoom room = FindRoom(message) as SFSRoom;
                    if (room == null)
                    {
                        Log(LogLevel.WARN, "roomVars for an unknown room");
                        break;
                    }
                    List<string> changed = room.SetVariables(SFSJson.ReadObject(Member(message, "vars")));
                    Dispatch(conn, SFSEvent.ROOM_VARIABLES_UPDATE, new Hashtable() { { "room", room }, { "changedVars", new ArrayList(changed) } });
                    break;
                }
            case "userVars":
                {
                    SFSUser user;
                    int id = Number(message, "user", -1);
                    if (id < 0)
                        user = MySelf as SFSUser;
                    else
                        users.TryGetValue(id, out user);
                    if (user == null)
                    {
                        Log(LogLevel.WARN, "userVars for an unknown user");
                        break;
                    }
                    List<string> changed = user.SetVariables(SFSJson.ReadObject(Member(message, "vars")));
                    Dispatch(conn, SFSEvent.USER_VARIABLES_UPDATE, new Hashtable() { { "user", user }, { "changedVars", new ArrayList(changed) } });
                    break;
                }
            case "userEnter":
                {
                    SFSRoom room = FindRoom(message) as SFSRoom;
                    SFSUser user = ReadUser(Member(message, "user"));
                    if (room != null)
                        room.AddUser(user);
                    Dispatch(conn, SFSEvent.USER_ENTER_ROOM, new Hashtable() { { "user", user }, { "room", room } });
                    break;
                }
            case "userExit":
                {
                    SFSRoom room = FindRoom(message) as SFSRoom;
                    SFSUser user;
                    users.TryGetValue(Number(message, "user", -1), out user);
                    if (user == null)
                        break;
                    if (room != null)
                        room.RemoveUser(user);
                    Dispatch(conn, SFSEvent.USER_EXIT_ROOM, new Hashtable() { { "user", user }, { "room", room } });
                    break;
                }
            // Only the room manager is updated and no event is dispatched here, unlike the real
            // client, which raises ROOM_GROUP_SUBSCRIBE (and ROOM_GROUP_UNSUBSCRIBE for the next
            // case).
            case "groupSubscribe":
                RoomManager.AddGroup(Text(message, "group"));
                break;
            case "groupUnsubscribe":
                RoomManager.RemoveGroup(Text(message, "group"));
                break;
            case "admin":
                Dispatch(conn, SFSEvent.ADMIN_MESSAGE, new Hashtable() { { "message", Text(message, "message") }, { "data", SFSJson.ReadObject(Member(message, "data")) } });
                break;
            case "pong":
                if (LagMonitor != null && LagMonitor.IsRunning)
                    Dispatch(conn, SFSEvent.PING_PONG, new Hashtable() { { "lagValue", LagMonitor.OnPong() } });
                break;
            default:
                Log(LogLevel.WARN, "Unknown message from server: " + type);
                break;
            }
        }

        private Room FindRoom(JsonElement message)
        {
            int id = Number(message, "room", -1);
            return id < 0 ? LastJoinedRoom : RoomManager.GetRoomById(id);
        }

        private Hashtable ErrorParams(JsonElement message)
        {
            return new Hashtable() { { "errorCode", (short)Number(message, "errorCode", 0) }, { "errorMessage", Text(message, "errorMessage") } };
        }

        /// <summary>The known user of that id (its variables updated), or a new one.</summary>
        private SFSUser ReadUser(JsonElement element)
        {
            int id = Number(element, "id", 0);
            SFSUser user;
            if (!users.TryGetValue(id, out user))
            {
                user = new SFSUser(id, Text(element, "name"));
                users[id] = user;
            }
            user.PrivilegeId = Number(element, "privilegeId", user.PrivilegeId);
            user.SetVariables(SFSJson.ReadObject(Member(element, "vars")));
            return user;
        }

        private SFSRoom ReadRoom(JsonElement element)
        {
            SFSRoom room = new SFSRoom(Number(element, "id", 0), Text(element, "name"), Text(element, "groupId") ?? "default");
            JsonElement value;
            room.IsGame = element.TryGetProperty("isGame", out value) && value.ValueKind == JsonValueKind.True;
            room.MaxUsers = Number(element, "maxUsers", 0);
            room.SetVariables(SFSJson.ReadObject(Member(element, "vars")));
            JsonElement list = Member(element, "users");
            if (list.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement item in list.EnumerateArray())
                    room.AddUser(ReadUser(item));
            }
            if (MySelf != null)
                room.AddUser(MySelf);
            return room;
        }

        private static JsonElement Member(JsonElement element, string name)
        {
            JsonElement value;
            return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out value) ? value : default(JsonElement);
        }

        private static string Text(JsonElement element, string name)
        {
            JsonElement value = Member(element, name);
            return value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }

        private static int Number(JsonElement element, string name, int fallback)
        {
            JsonElement value = Member(element, name);
            int number;
            return value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out number) ? number : fallback;
        }
    }
}
