/*
 * Hosts a TCP listening socket and tracks the client sockets it accepts, turning per-socket
 * callbacks into the public events below, each queued through TaskRunner.QueueOnMainThread rather
 * than called directly. Listen builds the listen socket with CreateSocket and wires its accept,
 * error and disconnect callbacks. Each accepted client is hooked to this class's receive, send,
 * error and disconnect handlers, added to the shared clients list, and then started receiving.
 * Received bytes become messages through CreateNetMessage before OnClientReceiveData is queued.
 * The clients list is locked on itself everywhere because socket callbacks reach it from other
 * threads, and Close disconnects clients before the listen socket.
 */
using System;
using System.Collections.Generic;

namespace TaldaRio
{
    using UnityEngine;
    using System.Net;
    using System.Net.Sockets;
    using TaldaRio.Debugging;

    public class NetActorServer : NetActor
    {
        /// <summary>
        /// Filter for Broadcast: a client gets the message only when this returns true; a null
        /// filter selects every client.
        /// </summary>
        public delegate bool CheckClientSocketDelegate(NetSocketClient client);

        private NetSocketListen socket;
        /// <summary>
        /// Each of these events is queued via TaskRunner.QueueOnMainThread, so subscribers run
        /// later than the socket callback that raised it.
        /// </summary>
        public Action<NetSocketClient> OnClientConnected;
        public Action<NetSocketClient> OnClientDisconnected;
        public Action<NetSocketClient, bool> OnClientSendData;
        public Action<NetSocketClient, INetMessage> OnClientReceiveData;
        public Action<Exception> OnListenError;
        public Action<Exception> OnClientSendError;
        public Action<Exception> OnClientReceiveError;

        /// <summary>
        /// Counts connect and disconnect callbacks separately from clients.Count; the property
        /// setter keeps it from going below zero.
        /// </summary>
        private int connectedClients;

        /// <summary>
        /// Touched by accept, error and disconnect callbacks as well as by Broadcast and Close;
        /// every access locks this list.
        /// </summary>
        private List<NetSocketClient> clients = new List<NetSocketClient>();

        public bool IsListening
        {
            get;
            private set;
        }

        public int ConnectedClients
        {
            get { return connectedClients; }
            // A decrement below zero is stored as zero, e.g. 0 - 1 gives 0.
            private set { connectedClients = Mathf.Max(0, value); }
        }

        /// <summary>
        /// T is the client socket type the listener creates for each accepted connection, and T2 is
        /// the message type handed to CreateSocket. Returns true only when the socket was bound and
        /// is accepting; a call while a socket already exists logs a warning and returns false.
        /// </summary>
        public bool Listen<T, T2>(int port, IPAddress listenIp = null, int backlog = 10)
            where T : NetSocketClient
            where T2 : INetMessage
        {
            if (socket == null)
            {
                // Reset before the attempt, so a listen error raised synchronously inside
                // socket.Listen reaches Close in OnSocketListenError while IsListening is false,
                // and that Close does nothing.
                IsListening = false;
                try
                {
                    socket = CreateSocket<NetSocketListen, T2>(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                    // Wired before Listen because Listen reports bind failures through
                    // OnListenError synchronously and starts accepting immediately.
                    socket.OnListenError = OnSocketListenError;
                    socket.OnClientConnected = OnSocketClientConnected;
                    socket.OnDisconnect = OnSocketDisconnect;
                    IsListening = socket.Listen<T>(port, listenIp, backlog);
                    if (!IsListening)
                    {
                        // A refused Listen, e.g. a port in use, releases the socket so a later
                        // Listen can try again.
                        socket.Disconnect();
                        socket = null;
                    }
                    return IsListening;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Exception when attempting to host (" + port + "): " + e);
                }
            }
            else
            {
                Debug.LogWarning("Can not listen because we are already listening");
            }
            return false;
        }

        public virtual void Broadcast(INetMessage data, CheckClientSocketDelegate checkIfSuitable = null)
        {
            // Serialized once and the same array is handed to every selected client; BeginSend
            // appends the terminator in its own copy, so sharing it is fine.
            byte[] dataBytes = data.Serialize();
            lock (clients)
            {
                // BeginSend can fail synchronously and run OnClientSocketSendError on this thread,
                // which re-enters the reentrant lock and removes the client; iterating over a copy
                // keeps that removal from breaking the foreach.
                List<NetSocketClient> cs = new List<NetSocketClient>(clients);
                foreach(NetSocketClient c in cs)
                {
                    if (checkIfSuitable == null || checkIfSuitable(c))
                    {
                        c.BeginSend(dataBytes);
                    }
                }
            }
        }

        public override void Close()
        {
            // closeLock comes from NetActor and serializes concurrent Close calls; the IsListening
            // check makes every call after the first do nothing.
            lock (closeLock)
            {
                if (IsListening)
                {
                    // Cleared first, so a Close reached again during this teardown, for example
                    // through a listen error, returns early.
                    IsListening = false;

                    Debug.Log("Closing Server");

                    lock (clients)
                    {
                        // Disconnecting a client raises its OnDisconnect, which runs
                        // OnClientSocketDisconnect and removes it from clients on this same
                        // thread, so the loop walks a copy.
                        List<NetSocketClient> cs = new List<NetSocketClient>(clients);
                        foreach (NetSocket c in cs)
                        {
                            c.Disconnect();
                        }
                        clients.Clear();
                    }
                    // Set explicitly after the list is cleared, whatever the per-client disconnect
                    // handlers left in the counter.
                    ConnectedClients = 0;

                    if (socket != null)
                    {
                        socket.Disconnect();
                        // Nulled so a later Listen can create a new listen socket.
                        socket = null;
                    }

                    Debug.Log("Closing Server - Done");

                    base.Close();
                }
            }
        }

        /// <summary>
        /// Runs on the listener's accept callback. Handlers are attached and the client is
        /// registered before BeginReceive, so the first message or an immediate disconnect finds
        /// the client already in place.
        /// </summary>
        private void OnSocketClientConnected(NetSocketListen socket, NetSocketClient clientSocket)
        {
            Debug.Log("Client connected");
            // Incremented here and decremented by each of the three client error and disconnect
            // handlers below.
            ConnectedClients++;
            clientSocket.OnReceiveData = OnClientSocketReceiveData;
            clientSocket.OnSendData = OnClientSocketSendData;
            clientSocket.OnReveiceError = OnClientSocketReceiveError;
            clientSocket.OnSendError = OnClientSocketSendError;
            clientSocket.OnDisconnect = OnClientSocketDisconnect;
            if (OnClientConnected != null)
            {
                TaskRunner.QueueOnMainThread(() => OnClientConnected(clientSocket));
            }

            lock (clients){
                clients.Add(clientSocket);
            }
            clientSocket.BeginReceive();
        }

        protected virtual void OnClientSocketSendData(NetSocket socket, int bytesSend)
        {
            if (OnClientSendData != null)
            {
                NetSocketClient clientSocket = socket as NetSocketClient;
                TaskRunner.QueueOnMainThread(() => OnClientSendData(clientSocket, bytesSend > 0));
            }
        }

        protected virtual void OnClientSocketReceiveData(NetSocket socket, byte[] data)
        {
            if (OnClientReceiveData != null)
            {
                NetSocketClient clientSocket = socket as NetSocketClient;
                // Parsed on the socket callback before queueing, so subscribers receive an
                // INetMessage; with no subscriber the bytes are not parsed at all.
                INetMessage message = CreateNetMessage(data);

                TaskRunner.QueueOnMainThread(() => OnClientReceiveData(clientSocket, message));
            }
        }

        private void OnSocketListenError(NetSocket socket, Exception exception)
        {
            Debug.LogWarning("Listen error: " + exception);
            // Closed before the event is queued, so subscribers see IsListening as false.
            Close();
            if (OnListenError != null)
            {
                TaskRunner.QueueOnMainThread(() => OnListenError(exception));
            }
        }

        protected virtual void OnClientSocketReceiveError(NetSocket socket, Exception exception)
        {
            Debug.Log("(Recv Error) Client disconnected: " + exception);
            NetSocketClient clientSocket = socket as NetSocketClient;
            lock (clients)
            {
                // Disconnect clears the client's data handlers, closes the socket and raises any
                // remaining OnDisconnect; the lock is reentrant, so a handler that locks clients
                // again on this thread does not deadlock.
                socket.Disconnect();
                clients.Remove(clientSocket);
            }
			ConnectedClients--;
            if (OnClientReceiveError != null)
            {
                TaskRunner.QueueOnMainThread(() => OnClientReceiveError(exception));
            }
        }

        protected virtual void OnClientSocketSendError(NetSocket socket, Exception exception)
        {
            Debug.Log("(Send Error) Client disconnected: " + exception);
            NetSocketClient clientSocket = socket as NetSocketClient;
            lock (clients)
            {
                socket.Disconnect();
                clients.Remove(clientSocket);
            }
			ConnectedClients--;
			if (OnClientSendError != null)
            {
                TaskRunner.QueueOnMainThread(() => OnClientSendError(exception));
            }
        }

        protected virtual void OnClientSocketDisconnect(NetSocket socket)
        {
            Debug.Log("Client disconnected");
            NetSocketClient clientSocket = socket as NetSocketClient;
            lock (clients)
            {
                clients.Remove(clientSocket);
            }
            ConnectedClients--;

            if (OnClientDisconnected != null)
            {
                TaskRunner.QueueOnMainThread(() => OnClientDisconnected(clientSocket));
            }
        }
    }
}
