/*
 * IPv4 TCP client built on NetActor. Connect creates one NetSocketConnect for message type T,
 * attaches the connect callbacks and starts connecting; it refuses while a socket exists. On
 * success the socket starts receiving and OnConnected is queued on the main thread; on a connect
 * error the client closes and queues OnConnectionError. Close runs under the shared lock,
 * disconnects the socket and drops it, so Connect can be called again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace TaldaRio
{
    public class NetActorClient : NetActor
    {
        public bool IsConnected { get; private set; }

        private NetSocketConnect server;

        public Action OnConnected;
        public Action<Exception> OnConnectionError;

        public NetActorClient()
        {
        }

        public bool Connect<T>(IPAddress ip, int port) where T : INetMessage
        {
            if (server == null)
            {
                IsConnected = false;
                Debug.Log("Connecting to " + ip + ":" + port);
                try
                {
                    server = CreateSocket<NetSocketConnect, T>(global::System.Net.Sockets.AddressFamily.InterNetwork, global::System.Net.Sockets.SocketType.Stream, global::System.Net.Sockets.ProtocolType.Tcp);
                    server.OnConnected = OnSocketConnected;
                    server.OnConnectedError = OnConnectedError;
                    // Set before the connection completes, so Close, including the one in
                    // OnConnectedError, still tears down the socket.
                    IsConnected = true;

                    server.Connect(ip, port);
                    return true;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Exception when attempting to connect to (" + ip + ":" + port + "): " + e);
                }
            }
            else
            {
                Debug.LogWarning("Can not connect because we are already connected");
            }

            return false;
        }

        public virtual void Send(INetMessage message)
        {
            // Works only between Connect and Close, while server is set.
            server.Send(message);
        }

        public override void Close()
        {
            lock (closeLock)
            {
                // Only the first Close after connecting does any work. Later or concurrent calls
                // see IsConnected false, return, and do not invoke OnClosed again.
                if (IsConnected)
                {
                    IsConnected = false;
                    // Close COMs
                    Debug.Log("Closing Client");
                    if (server != null)
                    {
                        server.Disconnect();
                        server = null;
                    }

                    Debug.Log("Closing Client - Done");
                    base.Close();
                }
            }
        }

        protected virtual void OnSocketConnected(NetSocketConnect socket)
        {
            Debug.Log("Connected to server");

            // Receiving starts only once the connection is established.
            socket.BeginReceive();
            IsConnected = true;
            if (OnConnected != null)
            {
                TaskRunner.QueueOnMainThread(OnConnected);
            }
        }

        protected virtual void OnConnectedError(NetSocket socket, Exception exception)
        {
            Debug.LogWarning("Connect error: " + exception);
            Close();
            if (OnConnectionError != null)
            {
                TaskRunner.QueueOnMainThread(() => OnConnectionError(exception));
            }
        }
    }
}
