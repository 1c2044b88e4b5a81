namespace TaldaRio
{
    /// <summary>
    /// Marks a singleton that GetInstance must not create: it lives in a scene, and GetInstance
    /// returns it or null.
    /// </summary>
    public interface ICanNotSpawn
    {
    }
}
