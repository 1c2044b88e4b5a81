/*
 * Animation banks map lowercase animation keys to definitions for an animation manager. The
 * abstract base caches the key list and lowercases lookups, and the bundle layer forwards them to
 * an AnimBundle. Two loaders build banks either from a Resources prefab, with a marker type
 * choosing the folder, or from an asset bundle, where the bank becomes the bundle's Owner. The
 * static helpers create a bank by reflection; a manager then calls Init on registration and
 * Cleanup on removal.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public abstract class AnimationBank
	{
		public int LastIndex { get; private set; }

		/// <summary>
		/// The manager that owns this bank.
		/// </summary>
		public IAnimationManager Owner { get; private set; }


		public void Init(IAnimationManager owner)
		{
			Owner = owner;
			InitBank();
			CleanKeyCache();
		}


		public void Cleanup()
		{
			CleanupBank();
			CleanKeyCache();
			Owner = null;
		}

		public string[] GetKeys()
		{
			// An empty cache counts as unbuilt, so a bank with no keys rebuilds on every call;
			// CleanKeyCache empties it to force a rebuild.
			if (keyCache == null || keyCache.Length == 0)
			{
				keyCache = GetBankKeys().ToLower();
			}

			return keyCache;
		}

		public void CleanKeyCache()
		{
			Array.Resize(ref keyCache, 0);
		}

		public bool HasAnimation(string animationKey)
		{
			// Lookups are lowercased with the invariant culture, so "Run" and "RUN" both query
			// "run".
			return HasBankAnimation(animationKey.ToLowerInvariant());
		}

		public AnimBundle.AnimationDefinition GetAnimation(string animationKey)
		{
			return GetBankAnimation(animationKey.ToLowerInvariant());
		}

		protected abstract void InitBank();


		protected abstract void CleanupBank();


		protected abstract string[] GetBankKeys();


		protected abstract bool HasBankAnimation(string animationKey);


		protected abstract AnimBundle.AnimationDefinition GetBankAnimation(string animationKey);

		private string[] keyCache = new string[0];
	}

	public abstract class AnimationBankBundle<T> : AnimationBank 
		where T : class
	{
		public AnimationBankBundle(AnimBundle bundle)
		{
			if (bundle != null)
			{
				// SetBundle is virtual and called from this constructor, so an override such as
				// the asset-bundle one runs before the subclass constructor body.
				SetBundle(bundle);
			}
		}

		/// <summary>
		/// The animation bundle instance that keeps all the references for the animations.
		/// </summary>
		public AnimBundle Bundle { get; protected set; }

		protected virtual void SetBundle(AnimBundle bundle)
		{
			Bundle = bundle;
		}

		protected override void CleanupBank()
		{

		}

		protected override AnimBundle.AnimationDefinition GetBankAnimation(string animationKey)
		{
			return Bundle.GetAnimationDefinition(animationKey);
		}

		protected override string[] GetBankKeys()
		{
			return Bundle.GetKeys();
		}

		protected override bool HasBankAnimation(string animationKey)
		{
			return Bundle.HasKey(animationKey);
		}

		protected override void InitBank()
		{

		}

		public static T CreateOrNull(AnimBundle bundle)
		{
			// Requires T to have a public constructor that takes a single AnimBundle.
			return (T)Activator.CreateInstance(typeof(T), bundle);
		}
	}

	public abstract class AnimationBankFromResourceBundle<T, TFlags> : AnimationBankBundle<T> 
		where T : AnimationBankBundle<T> 
		where TFlags : AnimationBankFlags
	{
		public AnimationBankFromResourceBundle(AnimBundle bundle) 
			: base(bundle) { }

		private static bool IsGameBank()
		{
			// TFlags is a marker: a type implementing IGameBank selects the current game's folder,
			// anything else the Common folder.
			return typeof(IGameBank).IsAssignableFrom(typeof(TFlags));
		}

		protected static string GetResourcePath(string resourceName)
		{
			// Example: resource "Hero" with a non-game flag gives "Common/Animations/Hero"; a game
			// flag puts the GameController's gameName in place of "Common".
			string path = string.Format("{0}/Animations/{1}", IsGameBank() ? PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.gameName : "Common", resourceName);

			return path;
		}

		public static T CreateOrNull(string resourceName)
		{
			GameObject prefab = Resources.Load<GameObject>(GetResourcePath(resourceName));
			// Returns null when the prefab is missing or lacks an AnimBundle component.
			AnimBundle bundle = !prefab ? null : prefab.GetComponent(typeof(AnimBundle)) as AnimBundle;
			if (bundle != null)
			{
				return CreateOrNull(bundle);
			}

			return null;
		}

		public static void CreateOrNullAsync(string resourceName, Action<T> onFinished)
		{
			AssetBundleManager.LoadResourceAsyncStatic(GetResourcePath(resourceName), (GameObject bundlePrefab) => 
			{
				AnimBundle bundle = !bundlePrefab ? null : bundlePrefab.GetComponent(typeof(AnimBundle)) as AnimBundle;
				if (bundle != null)
				{
					// onFinished is called only when an AnimBundle was found, so a failed load
					// produces no callback.
					onFinished(CreateOrNull(bundle));
				}
			});
		}

	}

	public class CommonResourceAnimationBank : AnimationBankFromResourceBundle<GameResourceAnimationBank, IsCommonBank>
	{
		public CommonResourceAnimationBank(AnimBundle bundle) 
			: base(bundle) { }
	}


	public class GameResourceAnimationBank : AnimationBankFromResourceBundle<GameResourceAnimationBank, IsGameBank>
	{
		public GameResourceAnimationBank(AnimBundle bundle)
			: base(bundle) { }
	}

	/// <summary>
	/// Marker types used only as TFlags to pick the resource folder.
	/// </summary>
	public class IsGameBank : AnimationBankFlags, IGameBank { }
	public class IsCommonBank : AnimationBankFlags, ICommonBank { }
	public abstract class AnimationBankFlags { }

	public abstract class AnimationBankFromBundle<T> : AnimationBankBundle<T>, IAnimationBankFromBundle
		where T : AnimationBankBundle<T>
	{
		public AnimationBankFromBundle(AnimBundle bundle)
			: base(bundle) { }


		protected override void SetBundle(AnimBundle bundle)
		{
			base.SetBundle(bundle);
			// Registers this bank as the bundle's Owner; OnBundleDestroyed is the counterpart that
			// removes the bank from its manager.
			bundle.Owner = this;
		}

		protected override void CleanupBank()
		{
			base.CleanupBank();

			if (Bundle != null)
			{
				AssetBundleManager.UnLoadAssetBundleStatic(Bundle.Bundle, false);
			}
		}

		public virtual void OnBundleDestroyed()
		{
			if (Owner != null)
			{
				// Unregistering makes the manager call Cleanup, which unloads the asset bundle and
				// clears Owner.
				Owner.UnregisterBank(this);
			}
		}

		public static T CreateOrNullFromBundle(string BankName, bool loadAll = true)
		{
			AnimBundle bundle = PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.LoadComponentFromMainAsset(typeof(AnimBundle), BankName, loadAll) as AnimBundle;
			if (bundle != null)
			{
				return CreateOrNull(bundle);
			}

			return null;
		}

		public static T CreateOrNullFromBundle(AssetBundleManager.BundleConfig bundle, bool loadAll = true)
		{
			return CreateOrNullFromBundle(bundle.GetName(), loadAll);
		}

		public static List<T> CreateBanksFromMasterBundle(AssetBundleManager.MasterBundleConfig masterBundle, string collectionId)
		{
			List<T> banks = new List<T>();

			List<AssetBundleManager.BundleConfig> bundles = masterBundle.GetBundlesFromCollection(collectionId);
			if (bundles != null)
			{
				for (int ii = 0; ii < bundles.Count; ++ii)
				{
					T bank = CreateOrNullFromBundle(bundles[ii]);
					if (bank != null)
					{
						banks.Add(bank);
					}
				}
			}

			return banks;
		}


	}

	public class BundleAnimationBank : AnimationBankFromBundle<BundleAnimationBank>
	{
		public BundleAnimationBank(AnimBundle bundle)
			: base(bundle) { }
	}
}
