using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Component of an animation bank prefab (from Resources or an asset bundle): the named
	/// animations, each with the AnimationInstance prefab that plays it. Keys match without case.
	/// A bank built from an asset bundle sets itself as Owner so it is told when this goes away.
	/// </summary>
	public class AnimBundle : MonoBehaviour
	{
		[Serializable]
		public class AnimationDefinition
		{
			public string Key;
			public GameObject AnimationInstancePrefab;
		}

		[SerializeField] public BundleDescriptor Bundle;

		[NonSerialized] public IAnimationBankFromBundle Owner;

		[SerializeField] public List<AnimationDefinition> Animations = new List<AnimationDefinition>();

		public string[] GetKeys()
		{
			var keys = new List<string>();
			if (Animations != null)
			{
				foreach (AnimationDefinition definition in Animations)
				{
					if (definition != null && !string.IsNullOrEmpty(definition.Key))
					{
						keys.Add(definition.Key);
					}
				}
			}
			return keys.ToArray();
		}

		public bool HasKey(string key)
		{
			return GetAnimationDefinition(key) != null;
		}

		public AnimationDefinition GetAnimationDefinition(string key)
		{
			if (Animations != null && !string.IsNullOrEmpty(key))
			{
				foreach (AnimationDefinition definition in Animations)
				{
					if (definition != null && key.EqualsIgnoreCase(definition.Key))
					{
						return definition;
					}
				}
			}
			return null;
		}

		private void OnDestroy()
		{
			// Lets the owning bank unregister itself and unload the bundle.
			if (Owner != null)
			{
				Owner.OnBundleDestroyed();
			}
		}
	}
}
