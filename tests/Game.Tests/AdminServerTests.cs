/*
 * Runs the game in a GameRun and drives its admin TCP server through AdminClient, which sends JSON
 * messages ended by a 0 byte and collects what comes back on a background thread.
 * AddAdminAndEnableLog is handed to GameRun to rewrite the run's data files, adding an admin
 * account and turning the log reporter on. LogIn then waits until the client's admin flag matches
 * the account. Ask treats every message except RemoteLog as a reply, so log lines pushed by the
 * server never satisfy its wait. The last test holds the admin port itself to check how
 * StartAdminServer behaves when it cannot listen.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using TaldaRio;
using Xunit;

namespace Game.Tests
{
    public class AdminServerTests
    {
        /// <summary>
        /// Read from the runtime settings on every use, so the clients and the listener that takes
        /// the port all use the same number.
        /// </summary>
        static int Port
        {
            get { return ProjectSettings.GetInstance().RuntimeSettings.AdminServerPort; }
        }

        [Fact]
        public void AdminOpensMenuGetsLogAndKillsConnection()
        {
            using (GameRun run = new GameRun(AddAdminAndEnableLog))
            {
                LogIn(run, "admin@example.com");
                run.Run("send NumbiesGameClient ToggleAdminMenu");
                Assert.True(GameClient.Instance.IsAdminServerActive());

                using (AdminClient admin = new AdminClient(Port))
                {
                    // Two messages in one write each get their reply.
                    JsonObject reply = admin.Ask(run, "{\"type\":\"Nonsense\",\"data\":{},\"Id\":4}", "{\"type\":\"RemoteLog_Subscribe\",\"data\":{},\"Id\":5}");
                    // Has is needed here because Ask returns only the last reply; "UnkownMessage"
                    // is matched exactly as spelled.
                    Assert.NotNull(admin.Has("UnkownMessage"));
                    Assert.Equal("Success", (string)reply["type"]);
                    // Trace: before is 0 and two messages go out, so Ask waits for two replies and
                    // returns index 1, the answer to Id 5.
                    Assert.Equal(5, (int)reply["Id"]);

                    reply = admin.Ask(run, "{\"type\":\"Command_Exec\",\"data\":{\"type\":\"KillConnection\"},\"Id\":6}");
                    // A command is answered twice: at once with Pending carrying the request Id,
                    // and later with a separate Command_Response, which is why the next line
                    // waits.
                    Assert.Equal("Pending", (string)reply["type"]);
                    Assert.Equal(6, (int)reply["Id"]);
                    Assert.True(run.WaitFor(() => admin.Has("Command_Response") != null, 5));
                    Assert.Equal("Success", (string)admin.Has("Command_Response")["data"]["type"]);
                    // Looks through the RemoteLog messages received after the RemoteLog_Subscribe
                    // above.
                    Assert.True(admin.Logged("Admin Command received: KillConnection"));
                    // The game's SmartFox connection dropped: the reconnect flow follows.
                    Assert.True(run.WaitFor(() => run.Log.Contains("Displaying Reconnect Popup"), 5));
                    Assert.False(GameClient.Instance.IsConnected);
                }
            }
            // Shutdown closed the admin server.
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, Port));
        }

        [Fact]
        public void NonAdminGetsNoServerFromTheMenuAndItsCommandsDoNotRun()
        {
            using (GameRun run = new GameRun(AddAdminAndEnableLog))
            {
                LogIn(run, "test@example.com");
                run.Run("send NumbiesGameClient ToggleAdminMenu");
                Assert.False(GameClient.Instance.IsAdminServerActive());

                // As the admin menu would: the server is up, but a non-admin's command stays queued.
                GameClient.Instance.StartAdminServer();
                using (AdminClient admin = new AdminClient(Port))
                {
                    JsonObject reply = admin.Ask(run, "{\"type\":\"Command_Exec\",\"data\":{\"type\":\"KillConnection\"},\"Id\":1}");
                    Assert.Equal("Pending", (string)reply["type"]);
                    // The game keeps running for a while. With no Command_Response and the
                    // connection still up, this shows the queued KillConnection was not carried
                    // out.
                    run.Run("wait 2");
                    Assert.Null(admin.Has("Command_Response"));
                    Assert.True(GameClient.Instance.IsTheoreticallyConnected);
                }
            }
        }

        [Fact]
        public void ServerIsNotListeningWhileItsPortIsTakenThenListens()
        {
            using (GameRun run = new GameRun())
            {
                // StartAdminServer needs the client instance, so the test waits for it first.
                Assert.True(run.WaitFor(() => GameClient.Instance != null));
                TcpListener taken = new TcpListener(IPAddress.Loopback, Port);
                taken.Start();
                try
                {
                    GameClient.Instance.StartAdminServer();
                    // StartAdminServer must not throw while the port is taken; it only leaves the
                    // server inactive.
                    Assert.False(GameClient.Instance.IsAdminServerActive());
                }
                finally
                {
                    // Frees the port even if the assertion failed, so the retry below and later
                    // tests can bind it.
                    taken.Stop();
                }
                // A failed start does not block a later one once the port is free.
                GameClient.Instance.StartAdminServer();
                Assert.True(GameClient.Instance.IsAdminServerActive());
            }
        }

        // A second account, admin on the game server (SmartFox privilege 3), and the log reporter on.
        static void AddAdminAndEnableLog(GameRun run)
        {
            JsonNode accounts = JsonNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(run.Data, "backend/accounts.json")));
            // The new account's idUser 1002 and nick Boss must match the game-server user added
            // below.
            accounts.AsArray().Add(JsonNode.Parse("{\"email\":\"admin@example.com\",\"password\":\"secret1\",\"idUser\":1002,\"nick\":\"Boss\",\"token\":\"tok-1002-admin\",\"gender\":\"MALE\"}"));
            run.WriteData("backend/accounts.json", accounts.ToJsonString());
            JsonNode server = JsonNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(run.Data, "gameserver.json")));
            // Privilege 3 is what makes this user an admin; its uc var repeats the account's id
            // 1002 as a long.
            server["users"]["Boss"] = JsonNode.Parse("{\"id\":2,\"name\":\"Boss\",\"privilegeId\":3,\"vars\":{\"uc\":{\"t\":\"array\",\"v\":[\"Boss\",1,0,{\"t\":\"long\",\"v\":1002}]}}}");
            run.WriteData("gameserver.json", server.ToJsonString());
            string props = System.IO.File.ReadAllText(System.IO.Path.Combine(run.Data, "backend/deviceProperty.json"));
            // This is a plain text replace, so it only works if the file has exactly this spacing;
            // otherwise nothing changes and the reporter stays off.
            run.WriteData("backend/deviceProperty.json", props.Replace("\"reporter\": { \"enable\": false", "\"reporter\": { \"enable\": true"));
        }

        static void LogIn(GameRun run, string email)
        {
            run.LogIn(email);
            Assert.True(run.WaitFor(() => GameClient.Instance.IsPlayerAdmin() == email.StartsWith("admin"), 5));
        }

        /// <summary>A tool on the admin socket: JSON messages ended by a 0 byte.</summary>
        sealed class AdminClient : IDisposable
        {
            readonly TcpClient tcp = new TcpClient();
            /// <summary>
            /// Shared between the reader thread and the test thread, so every access is made under
            /// lock on this list.
            /// </summary>
            readonly List<JsonObject> received = new List<JsonObject>();

            public AdminClient(int port)
            {
                tcp.Connect(IPAddress.Loopback, port);
                // A background thread, so a reader blocked on the socket does not keep the test
                // process alive.
                new Thread(Read) { IsBackground = true }.Start();
            }

            /// <summary>Sends the messages in one write and runs frames until a reply (any type but RemoteLog) to each
            /// comes; gives the last.</summary>
            public JsonObject Ask(GameRun run, params string[] messages)
            {
                // Only replies after this count belong to this call.
                int before = Replies().Count;
                // Each message is followed by a 0 byte, so two messages go out as one write:
                // first, 0, second, 0.
                byte[] bytes = Encoding.UTF8.GetBytes(string.Join("\0", messages) + "\0");
                tcp.GetStream().Write(bytes, 0, bytes.Length);
                Assert.True(run.WaitFor(() => Replies().Count >= before + messages.Length, 5), "no reply to " + string.Join(" ", messages));
                // Returns the reply at the position of the last message sent; the earlier replies
                // stay reachable through Has.
                return Replies()[before + messages.Length - 1];
            }

            /// <summary>The first message of that type received, or null.</summary>
            public JsonObject Has(string type)
            {
                // Only the first match is returned; later messages of the same type are ignored.
                lock (received)
                    return received.Find(m => (string)m["type"] == type);
            }

            public bool Logged(string text)
            {
                lock (received)
                    return received.Exists(m => (string)m["type"] == "RemoteLog" && ((string)m["data"]["m"]).Contains(text));
            }

            List<JsonObject> Replies()
            {
                lock (received)
                    return received.FindAll(m => (string)m["type"] != "RemoteLog");
            }

            void Read()
            {
                List<byte> message = new List<byte>();
                byte[] buffer = new byte[4096];
                // Dispose closes the socket, which makes the blocking Read throw; the empty catch
                // then ends the thread quietly.
                try
                {
                    int n;
                    // Read gives 0 when the server closes the connection, which ends the loop.
                    while ((n = tcp.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < n; i++)
                        {
                            // Bytes collect in message across reads, so a frame split over two
                            // reads is joined before parsing.
                            if (buffer[i] != 0)
                            {
                                message.Add(buffer[i]);
                                continue;
                            }
                            // Decoding happens only after the whole frame has arrived, so a
                            // multi-byte UTF-8 character split across reads still decodes
                            // correctly.
                            JsonObject m = JsonNode.Parse(Encoding.UTF8.GetString(message.ToArray())).AsObject();
                            message.Clear();
                            lock (received)
                                received.Add(m);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            public void Dispose()
            {
                tcp.Close();
            }
        }
    }
}
