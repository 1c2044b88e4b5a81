/*
 * Admin server built on the actor server; its clients are NetSocketAdmin sockets exchanging JSON
 * messages that carry a type, an Id and a data table. Init subscribes to the logger and to
 * received messages, then listens on the port and IP taken from the runtime project settings. Each
 * received message gets one reply carrying the request's Id: Success for a log subscription
 * change, Pending when a command is passed to the game client, and UnkownMessage,
 * Command_Exec_NoCommand or Error otherwise. Log lines are broadcast as RemoteLog messages, but
 * only to clients that subscribed.
 */
namespace TaldaRio
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using TaldaRio.Extensions;
    using UnityEngine;
    using Debug = UnityEngine.Debug;
    using Logger = TaldaRio.Debugging.Logger;

    public class NetAdminServer : NetActorServer
    {
        /// <summary>
        /// Wire message; Serialize and Deserialize round-trip it through the JSON keys "type",
        /// "data" and "Id".
        /// </summary>
        public class NetAdminMessage : INetMessage
        {
            /// <summary>
            /// Id used when none was given; replies copy the request's Id so a client can match
            /// them to its requests.
            /// </summary>
            public const int INVALID_MESSAGE_ID = -1;

            public int Id = INVALID_MESSAGE_ID;
            public Hashtable Data;
            public AdminServerMessageType MessageType;

            public NetAdminMessage()
            {
                Data = new Hashtable();
                MessageType = AdminServerMessageType.UnkownMessage;
            }

            public NetAdminMessage(AdminServerMessageType type)
            {
                Data = new Hashtable();
                MessageType = type;
            }

            public NetAdminMessage(AdminServerMessageType type, Hashtable data)
            {
                Data = data;
                MessageType = type;
            }
			
			public NetAdminMessage(int id, AdminServerMessageType type)
			{
				Data = new Hashtable();
                MessageType = type;
                Id = id;
            }

            public NetAdminMessage(int id, AdminServerMessageType type, Hashtable data)
            {
                Data = data;
                MessageType = type;
                Id = id;
            }

            #region INetMessage

            public void Deserialize(byte[] bytes)
            {
                try
                {
                    // If parsing fails, the exception is logged and the fields keep whatever was
                    // set before the failure. A missing "Id" key yields 0, since Convert.ToInt32
                    // of null returns 0.
                    Hashtable value = bytes.FromJSONByteArray();
                    Data = value["data"] as Hashtable;
                    MessageType = Utils.EnumFromString<AdminServerMessageType>(value["type"].ToString());
                    Id = Convert.ToInt32(value["Id"]);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }

            public byte[] Serialize()
            {
                byte[] result;
                try
                {
                    Hashtable hash = new Hashtable();
                    hash.Add("type", MessageType.ToString());
                    hash.Add("data", Data);
                    hash.Add("Id", Id);
                    result = hash.ToJSONByteArray();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                    // An empty result still goes out, because BeginSend turns it into a lone
                    // terminator, i.e. a zero-length frame.
                    result = new byte[] { };
                }

                return result;
            }

            #endregion
        }

        /// <summary>
        /// The wire carries the member name from ToString, not the number, so renaming a member
        /// changes the protocol.
        /// </summary>
        public enum AdminServerMessageType
        {
            // replys:
            Success = 0,
            Error = 1,
            Pending = 2,
            UnkownMessage = 3,

            // remote log commands:
            RemoteLog = 4,
            RemoteLog_Subscribe = 5,
            RemoreLog_Unsubscribe = 6,

            // command exec
            Command_Exec = 7,
            Command_Exec_NoCommand = 8,
            Command_Response = 9
        }

        public const int ADMIN_SERVER_PORT = 5050;
        /// <summary>
        /// Checked in HandleLog; when false, no log lines are broadcast even to subscribed clients.
        /// </summary>
        public bool EnableRemoteLog = true;

        public void Init()
        {
            // Removing before adding means calling Init twice still leaves a single subscription.
            PersistentSingleton<Logger, HideInHierarchy>.Instance.OnLog -= this.HandleLog;
            PersistentSingleton<Logger, HideInHierarchy>.Instance.OnLog += this.HandleLog;

            this.OnClientReceiveData -= this.HandleMessage;
            this.OnClientReceiveData += this.HandleMessage;
            ProjectSettings.RuntimeSettingsEntry settings = ProjectSettings.GetInstance().RuntimeSettings;
            // The result of Listen is ignored here. An AdminServerIp that does not parse gives
            // null from ToIp, so NetSocketListen falls back to its DefaultHostIP.
            this.Listen<NetSocketAdmin, NetAdminMessage>(settings.AdminServerPort, settings.AdminServerIp.ToIp());
        }

        public override void Close()
        {
            // The base teardown runs first, and the logger is unsubscribed afterwards; the
            // Instance null check skips unsubscription when no logger instance exists.
            base.Close();

            if (PersistentSingleton<Logger, HideInHierarchy>.Instance != null)
            {
                PersistentSingleton<Logger, HideInHierarchy>.Instance.OnLog -= this.HandleLog;
            }
        }

        /// <summary>
        /// Every received message gets a reply. If the message is not a NetAdminMessage or the
        /// client is not a NetSocketAdmin, the reply is Error with Id -1.
        /// </summary>
        private void HandleMessage(NetSocketClient client, INetMessage message)
        {
            NetAdminMessage m = message as NetAdminMessage;
            NetSocketAdmin admin = client as NetSocketAdmin;

            NetAdminMessage replyMessage = null;

            if (m != null && admin != null)
            {
                Debug.Log("Client Message received: " + m.MessageType);

                switch (m.MessageType)
                {
                    case AdminServerMessageType.RemoteLog_Subscribe:
                    case AdminServerMessageType.RemoreLog_Unsubscribe:
                        replyMessage = this.HandleRemoteLogMessage(admin, m);
                        break;

                    case AdminServerMessageType.Command_Exec:
                        replyMessage = this.HandleCommandMessage(admin, m);
                        break;

                    default:
                        replyMessage = new NetAdminMessage(AdminServerMessageType.UnkownMessage);
                        break;
                }
            }

            if (replyMessage != null && m != null)
            {
                // The reply carries the request's Id, e.g. Command_Exec with Id 7 is answered by
                // Pending with Id 7.
                replyMessage.Id = m.Id;
            }

            this.Send(client, replyMessage ?? new NetAdminMessage(-1, AdminServerMessageType.Error));
        }

        private NetAdminMessage HandleRemoteLogMessage(NetSocketAdmin client, NetAdminMessage message)
        {
            // Subscribe sets the flag to true and Unsubscribe sets it to false; both reply
            // Success.
            client.WantsRemoteLogging = (message.MessageType == AdminServerMessageType.RemoteLog_Subscribe);
            return new NetAdminMessage(AdminServerMessageType.Success);
        }

        private NetAdminMessage HandleCommandMessage(NetSocketAdmin client, NetAdminMessage message)
        {
            // Stays as the reply when Data is null or the parsed command type is UnkownCommand.
            AdminServerMessageType responseType = AdminServerMessageType.Command_Exec_NoCommand;

            if (message.Data != null)
            {
                GameClient.AdminCommand command = GameClient.AdminCommand.FromHash(message.Data, client);
                Debug.Log("Admin Command received: " + command.Type);
                if (command.Type != GameClient.AdminCommandType.UnkownCommand)
                {
                    PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.SendAdminCommand(command);
                    // Pending only tells the client that the command was passed to GameClient.
                    responseType = AdminServerMessageType.Pending;
                }
            }

            return new NetAdminMessage(responseType);
        }

        private void HandleLog(string message, string stackTrace, LogType logType)
        {
            // ConnectedClients counts every client, not just subscribers, and the per-client
            // subscription filter is applied in Broadcast; checking the count first avoids
            // building a message when nobody is connected.
            if (this.ConnectedClients > 0 && this.EnableRemoteLog)
            {
                Hashtable data = new Hashtable();
                // The short keys m, s and l hold the message, the stack trace and the log type
                // name.
                data.Add("m", message);
                data.Add("s", stackTrace);
                data.Add("l", logType.ToString());

                this.Broadcast(new NetAdminMessage(AdminServerMessageType.RemoteLog, data), this.WantsRemoteLog);
            }
        }

        private bool WantsRemoteLog(NetSocketClient client)
        {
            NetSocketAdmin adminClient = client as NetSocketAdmin;
            return adminClient != null && adminClient.WantsRemoteLogging;
        }
    }
}
