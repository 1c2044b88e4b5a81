/*
 * Client socket for an accepted connection, with a per-connection Hashtable that callers can
 * attach data to.
 */
namespace TaldaRio
{
    using System.Collections;
    using System.Net.Sockets;

    public class NetSocketClient : NetSocket
    {
        public Hashtable ClientData;

        public NetSocketClient(Socket socket) : base(socket)
        {
            ClientData = new Hashtable();
        }
    }
}
