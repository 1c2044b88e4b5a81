/*
 * Base class for socket endpoints. It creates a NetSocket of a chosen type and connects the
 * socket's send, receive, error and disconnect callbacks to its own handlers. It passes these on
 * as public actions queued onto the main thread through TaskRunner. Incoming bytes become messages
 * of the type given to CreateSocket, so CreateSocket must run before any data arrives. A
 * disconnect calls Close, which subclasses extend and which ends by invoking OnClosed.
 */
using System;
using UnityEngine;

namespace TaldaRio
{
    public abstract class NetActor
    {
        public Action<bool> OnSendData;
        public Action<INetMessage> OnReceiveData;
        public Action<NetSocket> OnDisconnected;
        public Action<Exception> OnSendError;
        public Action<Exception> OnReceiveError;
        public Action OnClosed;

        /// <summary>
        /// Message type stored by CreateSocket. CreateNetMessage creates it through Activator, so
        /// it needs a parameterless constructor.
        /// </summary>
        public Type NetMessage;

        /// <summary>
        /// Lock that subclasses take inside Close.
        /// </summary>
        protected object closeLock = new object();

        protected NetActor()
        {
        }

        public virtual void Close()
        {
            // Invoked at once on the calling thread, not queued like the other actions.
            if (OnClosed != null)
                OnClosed();
        }

        protected T CreateSocket<T, T2>(global::System.Net.Sockets.AddressFamily addressFamily, global::System.Net.Sockets.SocketType socketType, global::System.Net.Sockets.ProtocolType protocolType)
            where T : NetSocket
            where T2 : INetMessage
        {
            // The NetSocket subtype needs a constructor taking a System.Net.Sockets.Socket, which
            // is found by reflection.
            T socket = (T)Activator.CreateInstance(typeof(T), new global::System.Net.Sockets.Socket(addressFamily,
                                                                                       socketType,
                                                                                       protocolType));
            NetMessage = typeof(T2);

            socket.OnSendData = OnSocketSendData;
            socket.OnReceiveData = OnSocketReceiveData;
            socket.OnSendError = OnSocketSendError;
            socket.OnReveiceError = OnSocketReceiveError;
            socket.OnDisconnect = OnSocketDisconnect;

            return socket;
        }

        public virtual INetMessage CreateNetMessage(byte[] data)
        {
            INetMessage msg = Activator.CreateInstance(NetMessage) as INetMessage;
            // Null or empty data gives a newly constructed message with no deserialization.
            if (data != null && data.Length > 0)
            {
                msg.Deserialize(data);
            }

            return msg;
        }

        public virtual void Send(NetSocket socket, INetMessage message)
        {
            socket.BeginSend(message.Serialize());
        }

        protected virtual void OnSocketSendData(NetSocket socket, int bytesSend)
        {
            if (OnSendData != null)
            {
                // The handler gets true when at least one byte was sent.
                TaskRunner.QueueOnMainThread(() => OnSendData(bytesSend > 0));
            }
        }

        protected virtual void OnSocketReceiveData(NetSocket socket, byte[] data)
        {
            if (OnReceiveData != null)
            {
                // The message is built here, before queuing; only the handler runs on the main
                // thread.
                INetMessage msg = CreateNetMessage(data);
                TaskRunner.QueueOnMainThread(() => OnReceiveData(msg));
            }
        }

        protected virtual void OnSocketDisconnect(NetSocket socket)
        {
            Debug.Log("Socket Disconnected");
            // Close runs at once, before the OnDisconnected handler is queued.
            Close();

            if (OnDisconnected != null)
            {
                TaskRunner.QueueOnMainThread(() => OnDisconnected(socket));
            }
        }

        protected virtual void OnSocketSendError(NetSocket socket, Exception exception)
        {
            Debug.LogWarning("Send error: " + exception);

            if (OnSendError != null)
            {
                TaskRunner.QueueOnMainThread(() => OnSendError(exception));
            }
        }

        protected virtual void OnSocketReceiveError(NetSocket socket, Exception exception)
        {
            Debug.LogWarning("Receive error: " + exception);

            if (OnReceiveError != null)
            {
                TaskRunner.QueueOnMainThread(() => OnReceiveError(exception));
            }
        }
    }
}
