/*
 * Adapts the Woobi SDK to IAdProvider. Start registers an initialization listener, then
 * initializes the SDK, and raises OnProviderReady when initialization is reported. ShowAd attaches
 * show, close and error listeners for one popup, opens the popup type chosen from the reward flag
 * and the zone, and reports the outcome through the callback.
 */
using UnityEngine;
using System;

namespace TaldaRio
{
	public class WoobiProvider : IAdProvider
	{
		private readonly string appId;
		private bool showingAd;

		public event OnAdProviderReadyDelegate OnProviderReady;

		public string ProviderName { get { return "woobi"; } }

		public WoobiProvider()
		{
			var platform = GameController.Instance.Platform.ToLower();
			this.appId = GameController.GetGlobalString("ad_service.woobi." + platform + ".app_id");
			// Construction fails with AdProviderInitException when the platform's app id is
			// missing or empty.
			if (string.IsNullOrEmpty(appId))
				throw new AdProviderInitException("Woobi app id not found in global properties");
		}

		public void Start()
		{
			// The listener is attached before Init, so an initialization event raised during Init
			// is not missed.
			WoobiEventListener.onInitializedListener += () =>
			{
				Debug.Log("Initialized Woobi SDK version " + WoobiBridge.GetSdkVersion());
				if (OnProviderReady != null)
					OnProviderReady();
			};
			WoobiBridge.Init();
		}

		public void OnLoginCompleted(bool firstLogin)
		{
		}

		public void ShowAd(string zone, bool reward, Action<bool> callback)
		{
			var userId = GameController.Instance.Client.IdUser.ToString();
			// A user id of 0 means no logged-in user; the callback receives false and no listeners
			// are attached.
			if (userId == "0")
			{
				Debug.LogWarning(":WOOBI: Talsavik ID = 0, aborting");
				callback(false);
				return;
			}

			WoobiEventListener.OnShowPopupDelegate onShow = () =>
			{
				showingAd = true;
			};
			WoobiEventListener.OnClosePopupDelegate onClose = () =>
			{
				showingAd = false;
				callback(true);
			};
			WoobiEventListener.OnErrorDelegate onError = error =>
			{
				Debug.LogWarning(":WOOBI: Error: " + error);
				showingAd = false;
				callback(false);
			};
			WoobiEventListener.onShowPopupListener += onShow;
			WoobiEventListener.onClosePopupListener += onClose;
			WoobiEventListener.onErrorListener += onError;

			// The lambdas capture the callback variable rather than its value, so after this
			// reassignment the close and error handlers invoke the composed callback, which also
			// detaches all three listeners.
			callback = callback.Precompose(_ =>
			{
				// removes callbacks after popup closes
				WoobiEventListener.onShowPopupListener -= onShow;
				WoobiEventListener.onClosePopupListener -= onClose;
				WoobiEventListener.onErrorListener -= onError;
			});

			// A rewarded request opens a video popup; otherwise the "offerwall" zone opens the
			// offer list and any other zone opens a non-incentivised popup.
			if (reward)
				WoobiBridge.ShowPopup(appId, userId, null, null, null, WoobiBridge.AD_TYPE.VIDEO);
			else if (zone == "offerwall")
				WoobiBridge.ShowOffers(appId, userId);
			else
				WoobiBridge.ShowNonIncentivisedPopup(appId, userId);
		}

		public bool IsShowingAd()
		{
			return showingAd;
		}
	}
} // namespace TaldaRio
