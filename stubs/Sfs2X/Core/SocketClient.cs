// Stand-in for the SmartFox 2X client (Sfs2X): the socket client's reconnection state. The stand-in
// never reconnects by itself: a lost connection raises CONNECTION_LOST at once.
namespace Sfs2X.Core
{
    public class SocketClient
    {
        public bool IsReconnecting
        {
            get { return false; }
        }

        public void StopReconnection()
        {
        }
    }
}
