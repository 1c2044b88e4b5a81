/*
 * Serves ads from one configured AdMob bank, and its name carries the bank so that several banks
 * can be registered side by side. Each ShowAd call reads the zone's settings from global config,
 * loads a fresh interstitial or a hidden banner, and shows it once it has loaded. AdOpened and
 * AdClosed track the ad currently on screen, and IsShowingAd reads that state. A failed load, a
 * missing unit, a resolution mismatch and a reward request all end in a false callback.
 */
using System;

using UnityEngine;

using TaldaRio.Extensions;

using GoogleMobileAds.Api;

namespace TaldaRio
{
	public class AdMobProvider : IAdProvider, IHideableAdProvider
	{
		private readonly string adBank;
		private InterstitialAd currentInterstitial = null;
		private BannerView currentBanner = null;
		private BannerView shownBanner = null;
		
		private OnAdProviderReadyDelegate onProviderReady;
		
		public AdMobProvider(string bank)
		{
			adBank = bank;
			DebugUtils.Log("AdMobPlugin ready! (bank:" + adBank + ")");
		}
		
		public event OnAdProviderReadyDelegate OnProviderReady {
			add {
				onProviderReady += value;
			}
			remove {
				onProviderReady -= value;
			}
		}
		
		public string ProviderName{
			get { return "admob." + adBank; }
		}
		
		public void Start() {
		}
		
		/// <summary>
		/// The ready event fires on the first login only.
		/// </summary>
		public void OnLoginCompleted(bool firstLogin) {
			if (firstLogin) {
				if (onProviderReady != null) {
					onProviderReady();
				}
			}
		}
		
		/// <summary>
		/// Every failure is reported as Left(null), so ShowAd handles it in its interstitial branch
		/// with a null value.
		/// </summary>
		private void CacheAd(string zone, Action<Either<InterstitialAd, BannerView>> callback) {
			string adUnitID;
			bool isInterstitial;
			bool resolutionMatches;
			GetZoneSettings(zone, out adUnitID, out isInterstitial, out resolutionMatches);
			if (!resolutionMatches) {
				Debug.Log(":ADMOB: (" + adBank + ") Ad resolution does not match this device, skipping");
				callback(Either<InterstitialAd, BannerView>.Left(null));
				return;
			}
			
			if (!String.IsNullOrEmpty(adUnitID)) {
				AdRequest request = new AdRequest.Builder()
				                                 .AddExtra("campaign", zone)
				                                 .AddExtra("psgroup", GameController.Instance.Client.Player.GetSegmentationCode().ToString())
				                                 .AddExtra("game", GameController.Instance.gameName)
				                                 .AddExtra("env", GameController.Instance.Platform)
				                                 .Build();

				if (isInterstitial) {
					var interstitial = new InterstitialAd(adUnitID);
					interstitial.LoadAd(request);
					interstitial.AdLoaded += (EventHandler<EventArgs>)delegate(object intst, EventArgs eventArgs) {
						callback(Either<InterstitialAd, BannerView>.Left(interstitial));
					};
					interstitial.AdFailedToLoad += (EventHandler<AdFailedToLoadEventArgs>)delegate(object intst, AdFailedToLoadEventArgs eventArgs){
						callback(Either<InterstitialAd, BannerView>.Left(null));
						interstitial.Destroy();
					};
					interstitial.AdOpened += (EventHandler<EventArgs>)delegate(object intst, EventArgs eventArgs){
						currentInterstitial = interstitial;
					};
					interstitial.AdClosed += (EventHandler<EventArgs>)delegate(object intst, EventArgs eventArgs){
						currentInterstitial = null;
						interstitial.Destroy();
					};
				} else {
					var bannerView = new BannerView(adUnitID, AdSize.SmartBanner, AdPosition.Bottom);
					bannerView.LoadAd(request);
					// The banner is hidden right after loading, so it stays off screen until
					// ShowAd calls Show.
					bannerView.Hide();
					bannerView.AdLoaded += (EventHandler<EventArgs>)delegate(object banner, EventArgs eventArgs) {
						callback(Either<InterstitialAd, BannerView>.Right(bannerView));
					};
					bannerView.AdFailedToLoad += (EventHandler<AdFailedToLoadEventArgs>)delegate(object banner, AdFailedToLoadEventArgs eventArgs){
						callback(Either<InterstitialAd, BannerView>.Left(null));
						bannerView.Destroy();
					};
					bannerView.AdOpened += (EventHandler<EventArgs>)delegate(object banner, EventArgs eventArgs){
						currentBanner = bannerView;
					};
					// On close the banner is cleared and destroyed, which ends IsShowingAd for it.
					bannerView.AdClosed += (EventHandler<EventArgs>)delegate(object banner, EventArgs eventArgs){
						currentBanner = null;
						bannerView.Destroy();
					};
				}
			} else {
				Debug.Log(":ADMOB: null ad unit for zone " + zone + ", skipping");
				callback(Either<InterstitialAd, BannerView>.Left(null));
			}
		}
		
		/// <summary>
		/// The resolution check does not depend on orientation: the larger screen side is compared
		/// with the larger bound and the smaller side with the smaller one. For example, a
		/// 1080x1920 screen with min_width 800 and min_height 1280 passes, since 1920 &gt;= 1280
		/// and 1080 &gt;= 800. Bounds that are not set default to int min and max, so they always
		/// pass.
		/// </summary>
		void GetZoneSettings(string zone, out string adUnitID, out bool isInterstitial, out bool resolutionMatches) {
			adUnitID = GameController.GetGlobalString("ad_service.admob.banks." + adBank + ".zones." + zone + ".unit_ad", String.Empty);
			isInterstitial = GameController.GetGlobalFlag("ad_service.admob.banks." + adBank + ".zones." + zone + ".is_interstitial", false);
			int minWidth = GameController.GetGlobalInt("ad_service.admob.banks." + adBank + ".zones." + zone + ".min_width", Int32.MinValue);
			int minHeight = GameController.GetGlobalInt("ad_service.admob.banks." + adBank + ".zones." + zone + ".min_height", Int32.MinValue);
			int maxWidth = GameController.GetGlobalInt("ad_service.admob.banks." + adBank + ".zones." + zone + ".max_width", Int32.MaxValue);
			int maxHeight = GameController.GetGlobalInt("ad_service.admob.banks." + adBank + ".zones." + zone + ".max_height", Int32.MaxValue);
			int maxScreen = Math.Max(Screen.width, Screen.height);
			int minScreen = Math.Min(Screen.width, Screen.height);
			resolutionMatches = maxScreen >= Math.Max(minWidth, minHeight) &&
			                    minScreen >= Math.Min(minWidth, minHeight) &&
			                    maxScreen <= Math.Max(maxWidth, maxHeight) &&
			                    minScreen <= Math.Min(maxWidth, maxHeight);
			// A missing unit falls back to the "default" zone, and the fallback overwrites all
			// three outputs, the resolution result included.
			if (String.IsNullOrEmpty(adUnitID) && zone != "default") {
				GetZoneSettings("default", out adUnitID, out isInterstitial, out resolutionMatches);
			}
		}
		
		public void ShowAd(string zone, bool reward, Action<bool> callback) {
			if (reward) {
				// no rewards for admob
				callback(false);
				return;
			}
			CacheAd(zone, result => {
				result.Match(interst => {
					// Loading is asynchronous, so the scene is checked again once the ad arrives,
					// and the ad is dropped if the scene has left the lobby.
					if (interst != null && !AdController.Instance.SceneAllowsAds) {
						interst.Destroy();
						interst = null;
					}
					if (interst != null) {
						interst.Show();
					}
					callback(interst != null);
				}, banner => {
					if (banner != null && !AdController.Instance.SceneAllowsAds) {
						banner.Destroy();
						banner = null;
					}
					if (banner != null) {
						// Only one banner is kept on screen: the one shown before is destroyed
						// when it is replaced.
						if (shownBanner != null && shownBanner != banner) {
							shownBanner.Destroy();
						}
						shownBanner = banner;
						banner.Show();
					}
					callback(banner != null);
				});
			});
		}
		
		/// <summary>
		/// Only the banner can be hidden; an interstitial on screen is left alone.
		/// </summary>
		public void HideAd () {
			if (currentBanner != null) {
				currentBanner.Hide();
			}
		}
		
		/// <summary>
		/// True between an ad's AdOpened and AdClosed events.
		/// </summary>
		public bool IsShowingAd () {
			return currentInterstitial != null || currentBanner != null;
		}
	}
}
