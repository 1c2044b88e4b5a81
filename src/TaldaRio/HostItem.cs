namespace TaldaRio
{
    /// <summary>
    /// One game server of the lobby's "s" room variable, as GameClient.GetAvailableHosts reads it,
    /// with the label shown for it.
    /// </summary>
    public class HostItem
    {
        public HostItem(string name, string host, int port, short id)
        {
            Name = name;
            Host = host;
            Port = port;
            Id = id;
        }

        public string Name { get; private set; }
        public string Host { get; private set; }
        public int Port { get; private set; }
        public short Id { get; private set; }

        /// <summary>
        /// True when the client is connected to this host and port now, so migrating to it would
        /// only reconnect.
        /// </summary>
        public bool IsCurrentHost()
        {
            GameClient client = GameClient.Instance;
            return client != null && client.Host == Host && client.Port == Port;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}:{2}, id {3})", Name, Host, Port, Id);
        }
    }
}
