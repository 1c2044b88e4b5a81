/*
 * Client socket type for admin connections, adding a remote-log subscription flag.
 */
namespace TaldaRio
{
	using System.Net.Sockets;

	public class NetSocketAdmin : NetSocketClient
	{
		public bool WantsRemoteLogging = false;

		public NetSocketAdmin(Socket socket) : base(socket){}
	}
}
