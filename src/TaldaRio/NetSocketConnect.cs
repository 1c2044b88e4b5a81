/*
 * Outgoing TCP socket: Connect starts an asynchronous connect to the given IP and port, and the
 * outcome arrives later through OnConnected or OnConnectedError from the completion callback.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace TaldaRio
{
    using UnityEngine;

    public class NetSocketConnect : NetSocket
    {
        public delegate void OnConnectedDelegate(NetSocketConnect socket);

        public OnErrorDelegate OnConnectedError;

        public OnConnectedDelegate OnConnected;

        public NetSocketConnect(Socket socket) : base(socket) {}

        public bool Connect(IPAddress ip, int port)
        {
            try
            {
                if (Socket != null)
                {
                    // Returns true only once the connect has started. It returns false when Socket
                    // is null or BeginConnect throws, and in the second case OnConnectedError has
                    // already run synchronously.
                    Socket.BeginConnect(new IPEndPoint(ip, port), new AsyncCallback(this.OnConnectinFinished), this);
                    return true;
                }
            }
            catch (Exception e)
            {
                if (OnConnectedError != null)
                    OnConnectedError(this, e);
            }
            return false;
        }

        private void OnConnectinFinished(IAsyncResult result)
        {
            Debug.Log("Finishing connection attempt");
            try
            {
                this.Socket.EndConnect(result);
                if (OnConnected != null)
                {
                    OnConnected(this);
                }
            }
            catch (Exception e)
            {
                if (this.OnConnectedError != null)
                {
                    this.OnConnectedError(this, e);
                }
            }
        }

        /// <summary>
        /// Also clears the connect callbacks, so a connect that completes after Disconnect raises
        /// neither of them.
        /// </summary>
        protected override void CleanupDelegates()
        {
            base.CleanupDelegates();
            OnConnectedError = null;
            OnConnected = null;
        }
    }
}
