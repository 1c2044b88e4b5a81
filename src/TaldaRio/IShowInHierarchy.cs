namespace TaldaRio
{
    /// <summary>
    /// Marks a singleton whose spawned object is shown in the hierarchy.
    /// </summary>
    public interface IShowInHierarchy
    {
    }
}
