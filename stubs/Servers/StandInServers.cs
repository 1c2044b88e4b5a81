// Starts and stops the stand-in servers (backend and game server) on a data folder.
namespace Servers
{
    public static class StandInServers
    {
        public static void Start(string dataFolder)
        {
            GameServer.Start(dataFolder);
            Backend.Start(dataFolder);
        }

        public static void Stop()
        {
            GameServer.Stop();
            Backend.Stop();
        }
    }
}
