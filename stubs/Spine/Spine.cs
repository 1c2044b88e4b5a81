// Stand-in for the Spine runtime (Spine namespace): Skeleton and SkeletonRenderer, as src/ISkeletonAnimation.cs names them.
namespace Spine
{
    public class Skeleton
    {
    }

    public class SkeletonRenderer : UnityEngine.MonoBehaviour
    {
        public Skeleton skeleton;
    }
}
