/*
 * Spine skeleton animator contract: three bone-update events, a LateUpdate step, and the Skeleton.
 */
using Spine;

public delegate void UpdateBonesDelegate(SkeletonRenderer skeletonRenderer);
	
public interface ISkeletonAnimation {
	event UpdateBonesDelegate UpdateLocal;
	event UpdateBonesDelegate UpdateWorld;
	event UpdateBonesDelegate UpdateComplete;

	void LateUpdate();
	Skeleton Skeleton { get; }
}
