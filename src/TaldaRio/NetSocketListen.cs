/*
 * Listening TCP socket that binds, listens and accepts in a loop. Each accepted connection is
 * wrapped in an instance of the client type given to Listen and passed to OnClientConnected, and
 * then the next accept is started. Errors while binding, accepting or re-arming the accept go to
 * OnListenError.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace TaldaRio
{
    using UnityEngine;

    public class NetSocketListen : NetSocket
    {
        public delegate void OnClientConnectedDelegate(NetSocketListen socket, NetSocketClient clientSocket);

        public OnErrorDelegate OnListenError;

        public OnClientConnectedDelegate OnClientConnected;

        private Type socketType;
        private IPAddress defaultHostIp;

        public NetSocketListen(Socket socket) : base(socket) { }

        public IPAddress DefaultHostIP
        {
            get
            {
                if (this.defaultHostIp == null)
                {
                    // Resolved on first use and then cached; Listen uses it when it is given no
                    // IP.
                    this.defaultHostIp = NetUtils.GetPrivateIp();
                }
                return this.defaultHostIp;
            }
        }

        public IPAddress ListenIP
        {
            get;
            private set;
        }

        public bool Listen<T>(int port, IPAddress listenIp = null, int backlog = 10) where T : NetSocketClient
        {
            try
            {
                if(this.Socket != null)
                {
					this.ListenIP = listenIp == null ? this.DefaultHostIP : listenIp;
					Debug.Log("Listening on "+this.ListenIP+":"+port);
                    // The type must have a constructor that takes a Socket, because
                    // Activator.CreateInstance passes the accepted socket as the only argument;
                    // NetSocketClient and NetSocketAdmin both have one.
                    socketType = typeof(T);
                    Socket.Bind(new IPEndPoint(this.ListenIP, port));
                    Socket.Listen(backlog);
                    Socket.BeginAccept(new AsyncCallback(this.OnAccepted), this);
                    return true;
                }
            }
            catch(Exception e)
            {
                // Called synchronously, so the subscriber runs before Listen returns false.
                if (OnListenError != null)
                    OnListenError(this, e);
            }
            return false;
        }

        private void OnAccepted(IAsyncResult result)
        {
            // After Disconnect nulls Socket, the pending accept completes and this returns without
            // re-arming, which ends the accept loop.
            if (Socket == null)
            {
                return;
            }

            Debug.Log("Handling client connecting");

            try
            {
                // Exceptions thrown by EndAccept or by the OnClientConnected handler both go to
                // OnListenError, and the loop still continues below.
                NetSocketClient socketClient = Activator.CreateInstance(socketType, Socket.EndAccept(result)) as NetSocketClient;
                if (OnClientConnected != null)
                    OnClientConnected(this, socketClient);
            }
            catch(Exception e)
            {
                Debug.LogWarning("Exception when accepting incoming connection: " + e);
                if (OnListenError != null)
                    OnListenError(this, e);
            }

            try
            {
                // Re-armed after every accept, including a failed one.
                Socket.BeginAccept(new AsyncCallback(this.OnAccepted), this);
            }
            catch (Exception e)
            {
                if (OnListenError != null)
                    OnListenError(this, e);
            }
        }

        protected override void CleanupDelegates()
        {
            base.CleanupDelegates();
            OnListenError = null;
            OnClientConnected = null;
        }
    }
}
