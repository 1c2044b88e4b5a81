/*
 * Keeps a registry of ad providers keyed by provider name and routes each ad request through them.
 * Providers are added through InitializeProvider, started in OnStart and told of each login; any
 * provider that throws during start or login is dropped from the registry. PlayAd checks the
 * config and pacing rules, shows a loading popup, and then tries the zone's configured providers
 * in order until one shows an ad. Each frame, OnLateUpdate polls the providers and blocks game
 * input while any of them reports an ad on screen.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

using TaldaRio.Extensions;

namespace TaldaRio
{
	public partial class AdController : PersistentSingleton<AdController, ShowInHierarchy>
	{
		/// <summary>
		/// Raised once per PlayAd call with the zone, the reward flag and whether an ad was shown.
		/// </summary>
		public delegate void OnPlayAdDelegate(string zone, bool isReward, bool success);
		
		private delegate void OnBeginShowAdDelegate();
		private delegate void OnEndShowAdDelegate();
		
		private OnBeginShowAdDelegate OnBeginShowAd;
		private OnEndShowAdDelegate OnEndShowAd;
		public event OnPlayAdDelegate OnPlayAd;
		
		private int maxAdLoadingPopupSeconds;
		/// <summary>
		/// Starts at negative infinity, so the elapsed time before the first successful ad is
		/// infinite and the minimum-gap check cannot block it.
		/// </summary>
		private float lastAdShowSeconds = float.NegativeInfinity;
		private bool inputBlocked = false;
		
		private readonly Dictionary<string, IAdProvider> providers = new Dictionary<string, IAdProvider>();
		
		#region public properties
		public bool SceneAllowsAds {
			get {
				// True only while the current scene is a lobby; any null along the chain gives
				// false.
				return PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.NullChain(gc => gc.CurrentScene).Map(sc => sc.IsLobby) ?? false;
			}
		}
		#endregion
		
		/// <summary>
		/// The registry is keyed by ProviderName, so a second provider with the same name is
		/// rejected and the first one is kept. Failures are logged and never propagate to the
		/// caller.
		/// </summary>
		private void InitializeProvider<T>(Func<T> instance) where T : IAdProvider {
			try {
				T provider = instance();
				string providerName = provider.ProviderName;
				if (!providers.ContainsKey(providerName)) {
					providers[providerName] = provider;
					provider.OnProviderReady += delegate { this.OnProviderReady(provider); };
					Debug.Log(":AD: Provider initialized: " + providerName);
				} else {
					Debug.LogWarning(string.Format(":AD: Provider {0} already initialized, make sure to initialize each provider only once!", providerName));
				}
			} catch (Exception e) { 
				Debug.LogWarning(string.Format(":AD: Failed to initialize provider {0} with error {1}", typeof(T), e));
				GameController.DumpGlobalProperties();
			}
		}
		private void SubscribeToEvents() {
			bool firstLogin = true;
			// firstLogin is captured by the handler, so the value passed is true on the first
			// login only and false on every later one.
			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLoginCompleted += delegate { this.OnLoginCompleted(firstLogin); firstLogin = false; };
			OnPlayAd += delegate(string zone, bool reward, bool ok) { if (ok) { this.lastAdShowSeconds = Time.time; } };
			OnBeginShowAd += delegate { PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.BlockInputForAd = true; };
			OnEndShowAd += delegate { PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.BlockInputForAd = false; };
		}
		
		private void OnProviderReady(IAdProvider provider) {
		}
		
		#region MonoBehaviour methods

		/// <summary>
		/// Only the instance that wins the singleton runs Init, so providers are registered once.
		/// </summary>
		protected override void OnAwake()
		{
			base.OnAwake();
			if(Instance==this){
				Init();
			}
		}
		
		protected override void OnStart() {
			// Failed providers are collected and removed after the loop, because removing them
			// from the dictionary while enumerating it would throw.
			List<string> badProviders = new List<string>();
			foreach (IAdProvider provider in providers.Values) {
				string providerName = provider.ProviderName;
				
				try {
					Debug.Log(":AD: Starting " + providerName);
					provider.Start();
				} catch (Exception e) {
					Debug.LogWarning(string.Format(":AD: Failed to start provider {0} with error {1}", providerName, e));
					GameController.DumpGlobalProperties();
					badProviders.Add(providerName);
				}
			}
			foreach (string badProvider in badProviders) {
				providers.Remove(badProvider);
			}
		}
		
		private void OnLoginCompleted(bool firstLogin) {
			List<string> badProviders = new List<string>();
			foreach (IAdProvider provider in providers.Values) {
				string providerName = provider.ProviderName;
				
				try {
					Debug.Log(":AD: OnLoginCompleted callback for " + providerName + ", firstLogin=" + firstLogin);
					provider.OnLoginCompleted(firstLogin);
				} catch (Exception e) {
					Debug.LogWarning(string.Format(":AD: Caught exception calling OnLoginCompleted on {0}: {1}", providerName, e));
					GameController.DumpGlobalProperties();
					badProviders.Add(providerName);
				}
			}
			foreach (string badProvider in badProviders) {
				providers.Remove(badProvider);
			}
		}
		
		/// <summary>
		/// Edge detection: the events fire only when ShowingAd changes from its last polled value,
		/// and inputBlocked is then flipped to match. For example, false then true raises
		/// OnBeginShowAd once, and true then false raises OnEndShowAd once.
		/// </summary>
		protected override void OnLateUpdate() {
		    base.OnLateUpdate();
		    bool showing = ShowingAd();
		    if(this.inputBlocked != showing){
		        if(this.inputBlocked && OnEndShowAd != null){
		            OnEndShowAd();
		        }else if(!this.inputBlocked && OnBeginShowAd != null){
		            OnBeginShowAd();
		        }
		        this.inputBlocked = !this.inputBlocked;
		    }
		}
		
		#endregion
		
		#region ad playback
		public void PlayAd(string zone, bool isReward, Action<bool> onCompleted) {
			// Wraps onCompleted so that each completion path also raises OnPlayAd with the result.
			onCompleted = onCompleted.Precompose<bool>(ok => {
				if (OnPlayAd != null) {
					OnPlayAd(zone, isReward, ok);
				}
			});

			bool adsEnabled = BaseSettings<ProjectSettings>.GetInstance().GameSettings.ShowPubli
						   && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.ShowPubli
						   && SceneAllowsAds;

			// Let's use session policing for now. For using ads while playing we will need a different measure.
			int num_sessions = PlayerPrefs.GetInt("num_sessions", 0);
			int ns_limit = GameController.GetGlobalInt("ad_mercy_sessions", 0);
			int seconds_between_ads = GameController.GetGlobalInt("min_seconds_between_ads", 0);
			float elapsed = Time.time - lastAdShowSeconds;
			// Do not filter out if this is a reward-type award, e.g. when the player has used Tronga as money
			if (!isReward && (!adsEnabled || num_sessions <= ns_limit || elapsed <= seconds_between_ads)) {
				Debug.Log(string.Format(":AD: Ads not enabled for user (enabled={0}), minimum number of sessions not reached (current={1}) or too few seconds have passed since last ad (elapsed={2})", adsEnabled, num_sessions, elapsed));
			    onCompleted(false);
				return;
			}
			
			Debug.Log(string.Format(":AD: PlayAd: isReward={0} showPubli={1} numSessions={2} elapsed={3}", isReward, adsEnabled, ns_limit, elapsed));
			
			Scene curScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;
			// Without a scene there is nowhere to show the loading popup, so the request fails
			// right away.
			if (curScene == null) {
				onCompleted(false);
				return;
			}
			curScene.OpenPopup<PopupLoading>(
				p => { p.SetText(Locales.Instance.Get("PopupLoading.loading"), Locales.Instance.Get("PopupLoading.ads")); }, null, "loading_ad_" + zone);
			
			// A negative value turns off the timed close; the popup is then closed only when the
			// provider chain finishes.
			if (maxAdLoadingPopupSeconds >= 0) {
				this.WaitForSecondAndExec(maxAdLoadingPopupSeconds, _ => { curScene.ClosePopup<PopupLoading>("loading_ad_" + zone); });
			}
			
			IAdProvider selected = null;
			// try each provider in turn until one succeeds
			Cont.Run(GetZoneProviders(zone).ForEach(provider => {
				string name = provider.ProviderName;
				Debug.Log(":AD: Trying ad from " + name + " for zone " + zone);
				// ok is mapped to !ok, so a failed provider yields true and a successful one
				// yields false. selected holds the provider that showed the ad.
				return provider.ShowAdCont(zone, isReward)
					.MapCont(ok => {
						if (ok) {
							selected = provider;
						} else {
							Debug.Log(":AD: " + name + " failed, trying next");
						}
						return !ok;
					});
			}).MapCont(_ => {
			    // Runs once the chain ends. The popup is closed here as well as by the timer, and
			    // the caller is told whether any provider succeeded.
			    if (selected == null) {
					Debug.Log(":AD: No available ads for zone " + zone + ", giving up");
				} else {
					Debug.Log(":AD: Selected ad from " + selected.ProviderName);
				}
				curScene.ClosePopup<PopupLoading>("loading_ad_" + zone);
				onCompleted(selected != null);
			}));
		}
		
		[Obsolete("Not all ad providers offer a Hide()-like method")]
		public void StopAds() {
		    foreach (IAdProvider provider in providers.Values) {
				if (provider.IsShowingAd()) {
			        (provider as IHideableAdProvider).Map(h => h.HideAd());
				}
			}
		}
		
		/// <summary>
		/// True if any registered provider reports an ad on screen; OnLateUpdate polls this every
		/// frame.
		/// </summary>
		public bool ShowingAd() {
			foreach (IAdProvider provider in providers.Values) {
				if (provider.IsShowingAd()) {
					return true;
				}
			}
			return false;
		}
		
		public IEnumerable<IAdProvider> GetProviders() {
		    return providers.Values;
		}
		
		public IEnumerable<string> GetProviderNames() {
		    return providers.Keys;
		}
		
		/// <summary>
		/// A lazy iterator: the lookup and the log run only when it is enumerated. It yields
		/// nothing at all, not even "test", when the ad_zones dict is missing.
		/// </summary>
		public static IEnumerable<string> GetAdZones(bool includeTest) {
		    Hashtable zones = GameController.GetGlobalDict("ad_zones");
			if (zones != null) {
			    foreach (string key in zones.Keys) {
			        yield return key;
			    }
				if (includeTest) {
					yield return "test";
				}
			} else {
				Debug.Log(":AD: Could not find zone list");
			}
		}
		
		/// <summary>
		/// Yields providers in the order the zone's config list gives them. Names not in the
		/// registry are skipped with a warning, and this includes providers removed after they
		/// failed to start or log in.
		/// </summary>
		private IEnumerable<IAdProvider> GetZoneProviders(string zone) {
		    Hashtable zones = GameController.GetGlobalDict("ad_zones");
			if (zones == null || !zones.ContainsKey(zone)) {
			    Debug.LogWarning(":AD: Could not find provider list for zone " + zone);
				yield break;
			}
			ArrayList zoneProviders = zones[zone] as ArrayList;
			if (zoneProviders == null) {
			    Debug.LogWarning(":AD: Providers are not a list for zone " + zone);
				yield break;
			}
			foreach (object providerName in zoneProviders) {
			    string providerNameS = providerName as string;
				if (providerNameS != null && providers.ContainsKey(providerNameS)) {
				    yield return providers[providerNameS];
				} else {
					Debug.LogWarning(":AD: Provider is not configured or unknown: " + providerName);
				}
			}
		}
		
		public void With<Provider>(Action<Provider> f) where Provider : class, IAdProvider {
			Provider provider = Find<Provider>();
			if (provider != null) {
				f(provider);
			}
		}
		
		/// <summary>
		/// Returns the first registered provider of the requested type, in dictionary enumeration
		/// order, or null if there is none.
		/// </summary>
		public Provider Find<Provider>() where Provider : class, IAdProvider {
			foreach (IAdProvider s in providers.Values) {
				Provider provider = s as Provider;
				if (provider != null) {
					return provider;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Uses the dictionary indexer, so an unknown id throws KeyNotFoundException rather than
		/// returning null.
		/// </summary>
		public IAdProvider Find(string providerId) {
			return providers[providerId];
		}
		#endregion
	}
}
