/*
 * Marker classes with no members, used as the second type argument of PersistentSingleton; each
 * combines the show or hide marker interface with the no-spawn marker where its name says so.
 */
namespace TaldaRio
{
    public abstract class PersistentSingletonFlag
    {
    }

    public class ShowInHierarchy : PersistentSingletonFlag, IShowInHierarchy
    {
    }

    public class ShowInHierarchyNoSpawn : ShowInHierarchy, ICanNotSpawn
    {
    }

    public class HideInHierarchy : PersistentSingletonFlag, IHideInHierarchy
    {
    }

    public class HideInHierarchyNoSpawn : HideInHierarchy, ICanNotSpawn
    {
    }
}
