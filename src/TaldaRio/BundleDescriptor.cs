using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
  /// <summary>
  /// Use this if you want to include the prefab in build.
  /// Add this component to the gameObject containing game item(s) to be included in build,
  /// add all of the game items you want to one component in the gameObject.
  /// This component should never persist after game play.
  /// </summary>
  public class BundleDescriptor : MonoBehaviour
  {
    /// <summary>
    /// Include all of the GameObject prefabs you want into the build.
    /// </summary>
    public List<GameObject> Prefabs;

    /// <summary>
    /// Include all AudioClips you want into the build.
    /// </summary>
    public List<AudioClip> Audios;

    /// <summary>
    /// Include all AnimationClips you want into the build.
    /// </summary>
    public List<AnimationClip> Animations;

    /// <summary>
    /// Include all TextAssets you want into the build.
    /// </summary>
    public List<TextAsset> TextAssets;

    /// <summary>
    /// Include all ScriptableObject you want into the build.
    /// </summary>
    public List<ScriptableObject> Scriptables;

    /// <summary>
    /// These flags are stored on the component. No code shown here reads them.
    /// </summary>
    public bool CollectDependencies = true;
    public bool CompleteAssets = true;

    /// <summary>
    /// Returns a GameObject prefab found within the bundle descriptor.
    /// If none found returns null.
    /// </summary>
    /// <param name="itemName">
    /// The prefab name.
    /// </param>
    public GameObject FindPrefab(String itemName)
    {
      // Null list entries are skipped, and the name match ignores case. If several entries match,
      // the first in list order is returned.
      return Prefabs.Find(item => item != null && item.name.EqualsIgnoreCase(itemName));
    }

    /// <summary>
    /// Returns an AudioClip found within the bundle descripter.
    /// If none found returns null.
    /// </summary>
    public AudioClip FindAudio(String itemName)
    {
      return Audios.Find(item => item != null && item.name.EqualsIgnoreCase(itemName));
    }

    /// <summary>
    /// Lookup works like FindPrefab: null entries are skipped, case is ignored, and null is
    /// returned when nothing matches.
    /// </summary>
    public AnimationClip FindAnimation(String itemName)
    {
      return Animations.Find(item => item != null && item.name.EqualsIgnoreCase(itemName));
    }

    public TextAsset FindTextAsset(String itemName)
    {
      return TextAssets.Find(item => item != null && item.name.EqualsIgnoreCase(itemName));
    }

    public ScriptableObject FindScriptable(String itemName)
    {
      return Scriptables.Find(item => item != null && item.name.EqualsIgnoreCase(itemName));
    }

    /// <summary>
    /// This is a runtime-only property and is not serialized with the component's lists.
    /// </summary>
    public tk2dSpriteCollectionData EmptyCollection { get; set; }
  }
}
