/*
 * A per-type singleton manager that routes animation keys to registered banks and reference-counts
 * shared playback frames per sprite clip. Registering or removing a bank initializes or cleans it
 * up and rebuilds a lowercase key lookup table, which HasAnimation and GetAnimation read. The
 * frame cache is cleared whenever a scene change completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class AnimationManager<T> : PersistentSingleton<T, ShowInHierarchy>, IAnimationManager
		where T : AnimationManager<T>
	{
		public class AnimationFrameCache
		{
			public int Frame;
			public int Count;
		}

		[NonSerialized]
		public static Dictionary<int, AnimationFrameCache> AnimFrameCache = new Dictionary<int, AnimationFrameCache>();

		[NonSerialized]
		private List<AnimationBank> animBanks = new List<AnimationBank>();

		[NonSerialized]
		private Dictionary<string, AnimationBank> bankLUT = new Dictionary<string, AnimationBank>();

		protected override void OnAwake()
		{
			base.OnAwake();
			InitBanks();
		}

		protected override void OnTravelToSceneCompleted(string prevScene, string newScene)
		{
			base.OnTravelToSceneCompleted(prevScene, newScene);
			ResetFrameCache();
		}

		protected virtual void InitBanks()
		{

		}

		public bool RegisterBanks(List<AnimationBank> banks)
		{
			// Stops at the first bank that fails; banks registered before it stay registered.
			foreach (AnimationBank bank in banks)
			{
				if (RegisterBank(bank) == false)
				{
					return false;
				}
			}

			return true;
		}

		public bool RegisterBank(AnimationBank bank)
		{
			if (animBanks.AddUnique(bank))
			{
				bank.Init(this);
				UpdateBanks();
				return true;
			}

			return false;
		}

		public bool UnregisterBanks(List<AnimationBank> banks)
		{
			foreach (AnimationBank bank in banks)
			{
				if (UnregisterBank(bank) == false)
				{
					return false;
				}
			}

			return true;
		}

		public bool UnregisterBank(AnimationBank bank)
		{
			if (animBanks.Remove(bank))
			{
				bank.Cleanup();
				UpdateBanks();
				return true;
			}

			return false;
		}

		protected virtual void UpdateBanks()
		{
			bankLUT.Clear();

			for (int ii = 0; ii < animBanks.Count; ii++)
			{
				AnimationBank bank = animBanks[ii];
				string[] keys = bank.GetKeys();
				for (int jj = 0; jj < keys.Length; ++jj)
				{
					if (bank.HasAnimation(keys[jj]))
					{
						// Later banks overwrite earlier ones, so for a key present in several
						// banks the last registered wins.
						bankLUT[keys[jj]] = bank;
					}
				}
			}
			// Runs on each single registration or removal, so RegisterBanks unloads unused assets
			// once per bank.
			Resources.UnloadUnusedAssets();
		}

		public int GetCachedFrame(tk2dSpriteAnimationClip clip)
		{
			// Each call adds a user to the clip's entry and returns its stored frame, 0 for a new
			// entry; pair it with ClearFrameCache. Example: two calls give Count 2, one Clear
			// leaves 1, and a second Clear removes the entry.
			if (clip != null)
			{
				int hash = clip.GetHashCode();
				if (AnimFrameCache.ContainsKey(hash) == false)
				{
					AnimFrameCache[hash] = new AnimationFrameCache();
				}

				AnimFrameCache[hash].Count++;
				return AnimFrameCache[hash].Frame;
			}

			return 0;
		}

		public void UpdateFrameCache(tk2dSpriteAnimationClip clip, int frame)
		{
			if (clip != null)
			{
				int hash = clip.GetHashCode();
				// Only existing entries are updated; a clip never fetched through GetCachedFrame
				// is ignored.
				if (AnimFrameCache.ContainsKey(hash))
				{
					if (frame != AnimFrameCache[hash].Frame)
					{
						AnimFrameCache[hash].Frame = frame;
					}
				}
			}
		}

		public void ClearFrameCache(tk2dSpriteAnimationClip clip)
		{
			if (clip != null)
			{
				int hash = clip.GetHashCode();
				if (AnimFrameCache.ContainsKey(hash))
				{
					AnimFrameCache[hash].Count--;
					if (AnimFrameCache[hash].Count <= 0)
					{
						AnimFrameCache.Remove(hash);
					}
				}
			}
		}

		public void ResetFrameCache()
		{
			AnimFrameCache.Clear();
		}

		public AnimationBank GetBank(string animationKey)
		{
			animationKey = animationKey.ToLowerInvariant();

			if (bankLUT.ContainsKey(animationKey))
			{
				return bankLUT[animationKey];
			}

			return null;
		}

		public bool HasAnimation(string animationKey)
		{
			AnimationBank bank = GetBank(animationKey);
			// The table and the bank each lowercase the key, so any casing of a registered key
			// matches.
			return bank != null ? bank.HasAnimation(animationKey) : false;
		}

		public AnimBundle.AnimationDefinition GetAnimation(string animationKey)
		{
			AnimationBank bank = GetBank(animationKey);
			
			return bank != null ? bank.GetAnimation(animationKey) : null;
		}

		public AnimBundle.AnimationDefinition GetAnimation(Enum animation)
		{
			return GetAnimation(animation.Name(true, true));
		}

		public bool HasAnimation(Enum animation)
		{
			return HasAnimation(animation.Name(true, true));
		}
	}
}
