namespace TaldaRio
{
    /// <summary>
    /// Marks a singleton whose spawned object is hidden from the hierarchy.
    /// </summary>
    public interface IHideInHierarchy
    {
    }
}
