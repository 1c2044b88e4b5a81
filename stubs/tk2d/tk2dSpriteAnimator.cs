// Stand-in for 2D Toolkit (tk2d): tk2dSpriteAnimator and tk2dSpriteAnimationClip. The animator keeps the clip it plays
// and the frame or time it started from; no frame is drawn.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteAnimationClip
{
    public enum WrapMode
    {
        Loop,
        LoopSection,
        Once,
        PingPong,
        RandomFrame,
        RandomLoop,
        Single
    }

    public string name;
    public WrapMode wrapMode = WrapMode.Loop;
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    private readonly List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();
    private tk2dSpriteAnimationClip defaultClip;

    public tk2dSpriteAnimationClip CurrentClip { get; private set; }
    public int CurrentFrame { get; private set; }
    public float ClipTimeSeconds { get; private set; }
    public bool Playing { get; private set; }

    public tk2dSpriteAnimationClip DefaultClip
    {
        get
        {
            if (defaultClip == null)
            {
                // The unwritten prefab's default clip, named after the animator's object.
                defaultClip = GetClipByName(name);
            }
            return defaultClip;
        }
    }

    public tk2dSpriteAnimationClip GetClipByName(string clipName)
    {
        if (string.IsNullOrEmpty(clipName))
        {
            return null;
        }
        foreach (tk2dSpriteAnimationClip clip in clips)
        {
            if (clip.name == clipName)
            {
                return clip;
            }
        }
        // Any non-empty name without a clip gets a new one, which is kept, so the lookup never
        // fails. Real 2D Toolkit's GetClipByName returns null for a name its library lacks.
        tk2dSpriteAnimationClip newClip = new tk2dSpriteAnimationClip { name = clipName };
        clips.Add(newClip);
        return newClip;
    }

    public void Play()
    {
        Play(CurrentClip ?? DefaultClip);
    }

    public void Play(string clipName)
    {
        Play(GetClipByName(clipName));
    }

    public void Play(tk2dSpriteAnimationClip clip)
    {
        PlayFromFrame(clip, 0);
    }

    public void PlayFrom(tk2dSpriteAnimationClip clip, float clipStartTime)
    {
        CurrentClip = clip;
        CurrentFrame = 0;
        ClipTimeSeconds = clipStartTime;
        Playing = clip != null;
    }

    public void PlayFromFrame(tk2dSpriteAnimationClip clip, int frame)
    {
        CurrentClip = clip;
        CurrentFrame = frame;
        ClipTimeSeconds = 0f;
        Playing = clip != null;
    }

    public void StopAndResetFrame()
    {
        Playing = false;
        CurrentFrame = 0;
        ClipTimeSeconds = 0f;
    }
}
