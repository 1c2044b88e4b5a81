namespace TaldaRio
{
    /// <summary>
    /// A message sent through a NetSocket: written to bytes and read back from them.
    /// </summary>
    public interface INetMessage
    {
        byte[] Serialize();

        void Deserialize(byte[] bytes);
    }
}
