/*
 * Wraps a TCP socket with asynchronous receive and send and frames messages with a single zero
 * byte: BeginSend appends the terminator, and the receive loop gathers bytes until a zero appears,
 * then hands each complete frame to OnReceiveData without its terminator. Payloads therefore must
 * not contain a zero byte, or they arrive split into separate messages. Receiving is a chain in
 * which BeginReceive starts one read and OnReceive appends the chunk, then either reads again or
 * passes the data to OnReceiveDone, which splits out the frames and starts the next read with the
 * same state object so partial frames carry over. Disconnect clears the data handlers before
 * closing, so OnDisconnect is the one callback teardown raises.
 */
using System;
using System.Collections.Generic;

namespace TaldaRio
{
    using UnityEngine;
    using System.Net.Sockets;

    public class NetSocket
    {
        public delegate void OnDisconnectDelegate(NetSocket socket);

        public delegate void OnErrorDelegate(NetSocket socket, Exception exception);

        public delegate void OnReceiveDataDelegate(NetSocket socket, byte[] data);

        public delegate void OnSendDataDelegate(NetSocket socket, int bytesSend);

        /// <summary>
        /// Receive state, created once per BeginReceive and reused by every chained read after
        /// that.
        /// </summary>
        public class RecvStateObject
        {
            /// <summary>
            /// Bytes taken per read; a frame longer than this spans several reads.
            /// </summary>
            public const int BUFFER_SIZE = 1024;

            // Receive buffer.
            public byte[] buffer = new byte[BUFFER_SIZE];

            /// <summary>
            /// Bytes gathered across reads; whatever follows the last terminator stays here as the
            /// start of the next frame.
            /// </summary>
            public List<byte> receiveBuffer = new List<byte>();

            // lenght of received data
            public int Lenght = 0;

            // Client socket.
            public Socket workSocket = null;
        }

        public const byte NULL_TERMINATOR = 0x0;

        public OnDisconnectDelegate OnDisconnect;
        public OnReceiveDataDelegate OnReceiveData;
        public OnSendDataDelegate OnSendData;
        public OnErrorDelegate OnReveiceError;
        public OnErrorDelegate OnSendError;

        public NetSocket(Socket socket)
        {
            this.Socket = socket;
        }

        public Socket Socket
        {
            get;
            private set;
        }

        public void BeginReceive()
        {
            try
            {
                if (Socket != null)
                {
                    RecvStateObject recvStateObject = new RecvStateObject();

                    // The callback runs on a thread-pool thread, as usual for this asynchronous
                    // socket pattern.
                    Socket.BeginReceive(recvStateObject.buffer, 0, RecvStateObject.BUFFER_SIZE, 0,
                         new AsyncCallback(this.OnReceive), recvStateObject);
                }
            }
            catch (Exception e)
            {
                // Reached only when starting the read throws; failures after that are handled in
                // OnReceive.
                if (OnReveiceError != null)
                    OnReveiceError(this, e);
            }
        }

        bool IsEndOfStream(RecvStateObject so)
        {
            // An empty buffer is never complete; otherwise any zero byte anywhere in it marks at
            // least one whole frame.
            if (so.receiveBuffer.Count < 1)
                return false;

            return so.receiveBuffer.IndexOf(NULL_TERMINATOR) >= 0;
        }

        private void CloseSafe()
        {
            if (Socket != null)
            {
                try
                {
                    // If shutdown throws, the finally block still closes the socket. Socket is
                    // nulled afterwards, so repeated calls do nothing.
                    Socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("Failed to shutdown socket: " + e);
                }
                finally
                {
                    try
                    {
                        Socket.Close();
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogWarning("Failed to close socket: " + e);
                    }
                }
            }

            Socket = null;
        }

        private void OnReceive(IAsyncResult result)
        {
            try
            {
                RecvStateObject so = (RecvStateObject)result.AsyncState;
                // EndReceive returns 0 when the remote side closed the connection, which leads to
                // the else branch below.
                int bytesRead = Socket.EndReceive(result);

                if (bytesRead > 0)
                {
                    // Only the bytesRead bytes that were filled are copied, since the rest of
                    // buffer may hold bytes from an earlier read.
                    for (int i = 0; i < bytesRead; i++)
                        so.receiveBuffer.Add(so.buffer[i]);
                    so.Lenght += bytesRead;

                    // Example: reads of "ab" and then "c\0d" leave "abc\0d" in the buffer, so the
                    // frame "abc" is delivered and "d" is kept for the next frame.
                    if (!IsEndOfStream(so))
                    {
                        Socket.BeginReceive(
                            so.buffer, 0, RecvStateObject.BUFFER_SIZE,
                            0, new AsyncCallback(this.OnReceive), so);
                    }
                    else
                    {
                        OnReceiveDone(so);
                    }
                }
                else
                {
                    CloseSafe();
                    if (OnDisconnect != null)
                    {
                        OnDisconnect(this);
                        // Cleared after firing, so Disconnect or CleanupDisconnect later do not
                        // raise it a second time.
                        OnDisconnect = null;
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the socket is closed, OnDisconnect fires first, and OnReveiceError
                // fires after it.
                CloseSafe();
                if (OnDisconnect != null)
                {
                    OnDisconnect(this);
                    OnDisconnect = null;
                }
                if (OnReveiceError != null)
                    OnReveiceError(this, e);
            }
        }

        private void OnReceiveDone(RecvStateObject so)
        {
                int end;
                // Loops because one read can hold several frames, e.g. "a\0b\0" delivers "a" and
                // then "b".
                while ((end = so.receiveBuffer.IndexOf(NULL_TERMINATOR)) >= 0)
                {
                    if (OnReceiveData != null)
                    {
                        // The terminator's index equals the frame length, so a leading zero gives
                        // an empty array.
                        int copyCount = end;
                        byte[] data = new byte[copyCount];
                        so.receiveBuffer.CopyTo(0, data, 0, copyCount);

                        OnReceiveData(this, data);
                    }
                    // Removed even when OnReceiveData is null, so unhandled frames are dropped
                    // instead of piling up.
                    so.receiveBuffer.RemoveRange(0, end + 1);
                    so.Lenght -= end + 1;
                }

                // Socket is null if a handler disconnected this socket during delivery, and the
                // receive chain ends here.
                if (Socket != null)
                    Socket.BeginReceive(so.buffer, 0, RecvStateObject.BUFFER_SIZE, 0,
                         new AsyncCallback(this.OnReceive), so);
        }

        public void BeginSend(byte[] buffer)
        {
            try
            {
                // Copying lets the terminator be appended without changing the caller's array,
                // which Broadcast shares across clients.
                byte[] tmpBuffer = new byte[buffer.Length + 1];
                Array.Copy(buffer, 0, tmpBuffer, 0, buffer.Length);
                tmpBuffer[tmpBuffer.Length - 1] = NULL_TERMINATOR;

                // A null Socket throws here and is reported through OnSendError.
                Socket.BeginSend(tmpBuffer, 0, tmpBuffer.Length, 0, new AsyncCallback(this.OnSend), this);
            }
            catch (Exception e)
            {
                if (OnSendError != null)
                    OnSendError(this, e);
            }
        }

        public void Send(INetMessage message)
        {
            BeginSend(message.Serialize());
        }

        private void OnSend(IAsyncResult result)
        {
            try
            {
                if (result.IsCompleted)
                {
                    int bytesSend = Socket.EndSend(result);
                    if (bytesSend > 0)
                    {
                        if (OnSendData != null)
                            OnSendData(this, bytesSend);
                    }
                    else if (OnDisconnect != null)
                    {    // send ended 0 bytes, we are disconnected
                        Socket = null;
                        OnDisconnect(this);
                    }
                }
            }
            catch (Exception e)
            {
                if (OnSendError != null)
                    OnSendError(this, e);
            }
        }

        /// <summary>
        /// Handlers are cleared first, so closing raises no receive or send errors.
        /// CleanupDisconnect runs in finally, raising OnDisconnect even when Socket was already
        /// null.
        /// </summary>
        public virtual void Disconnect()
        {
            try
            {
                if (Socket != null)
                {
                    CleanupDelegates();
                    CloseSafe();
                }
            }
            catch(Exception e)
            {
                Debug.LogWarning("Failed to disconnect socket: " + e);
            }
            finally
            {
                CleanupDisconnect();
            }
        }

        private void CleanupDisconnect()
        {
            CloseSafe();
            if (OnDisconnect != null)
                OnDisconnect(this);
            OnDisconnect = null;
        }

        /// <summary>
        /// Virtual so subclasses can clear their own callbacks too; OnDisconnect is left set
        /// because CleanupDisconnect raises it.
        /// </summary>
        protected virtual void CleanupDelegates()
        {
            OnReceiveData = null;
            OnSendData = null;
            OnReveiceError = null;
            OnSendError = null;
        }
    }
}
