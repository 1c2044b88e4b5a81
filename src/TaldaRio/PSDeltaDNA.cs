/*
 * Starts and stops the DeltaDNA analytics SDK around the player's session and records events
 * through it. Login completion runs StartSdk, which reads the key and URLs from global properties,
 * validates them with Check, and starts the SDK under the player's Talsavik id; shutdown stops it.
 * The started flag and prevId are shared state: SendEvent records only while started, and a later
 * login under a different id stops and restarts the SDK.
 */
using DeltaDNA;
using UnityEngine;
using System;

namespace TaldaRio
{
	public class PSDeltaDNA : PersistentSingleton<PSDeltaDNA, HideInHierarchy>
	{
		private bool started;
		private long prevId;

		protected override void OnStart()
		{
			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLoginCompleted += OnLoginCompleted;
		}

		private void OnLoginCompleted()
		{
			StartSdk();
		}

		protected override void OnShutdown()
		{
			Debug.Log(":PSDeltaDNA: Shutting down");
			StopSdk();
			base.OnShutdown();
		}

		private void StartSdk()
		{
			var id = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.GetPlayerTalsavikId();

			// A repeat login with the same id keeps the running session; a different id (for
			// example 42 after 17) first ends the old session so the new one belongs to the new
			// user.
			if (started)
			{
				if (id == prevId) // already started
					return;
				else // SFS reconnected, we need to start DeltaDNA again
					StopSdk();
			}

			var debug = Debug.isDebugBuild;
			// Debug builds read "tracking.deltadna.key_dev" and release builds read
			// "tracking.deltadna.key_pro"; both use the same collect and engage URLs.
			var env = debug ? "dev" : "pro";

			var key = GameController.GetGlobalString("tracking.deltadna.key_" + env, string.Empty);
			var collectUrl = GameController.GetGlobalString("tracking.deltadna.collect_url", string.Empty);
			var engageUrl = GameController.GetGlobalString("tracking.deltadna.engage_url", string.Empty);

			if (Check(env, key, collectUrl, engageUrl, id))
			{
				DDNA.Instance.Settings.DebugMode = debug;
				DDNA.Instance.ClientVersion = ProjectSettings.GetPlatformSettings().BundleVersion;
				Debug.Log(":PSDeltaDNA: DebugMode = " + DDNA.Instance.Settings.DebugMode);
				Debug.Log(":PSDeltaDNA: ClientVersion = " + DDNA.Instance.ClientVersion);

				// The SDK's automatic newPlayer, gameStarted and clientDevice events are switched
				// off before StartSDK is called.
				DDNA.Instance.Settings.OnFirstRunSendNewPlayerEvent = false;
				DDNA.Instance.Settings.OnInitSendGameStartedEvent = false;
				DDNA.Instance.Settings.OnInitSendClientDeviceEvent = false;
				DDNA.Instance.StartSDK(key, collectUrl, engageUrl, id.ToString());

				// started and prevId are set only after a successful start, so a failed Check
				// leaves started false and the next login tries again.
				started = true;
				prevId = id;
				TriggerDefaultEvents();
			}
		}

		private void StopSdk()
		{
			if (started)
			{
				// gameEnded is sent before StopSDK and before started is cleared, because
				// SendEvent drops every event once started is false.
				SendGameEndedEvent();
				DDNA.Instance.StopSDK();
				started = false;
			}
		}

		/// <summary>
		/// The checks run in order and the first failure logs a warning and returns false: the id
		/// must be positive, then the key, collect URL and engage URL must each be non-empty.
		/// </summary>
		private bool Check(string env, string key, string collectUrl, string engageUrl, long id)
		{
			if (id <= 0)
			{
				Debug.LogWarning(":PSDeltaDNA: TalsaVikId = " + id);
				return false;
			}
			if (string.IsNullOrEmpty(key))
			{
				Debug.LogWarning(":PSDeltaDNA: key_" + env + " not found");
				return false;
			}
			if (string.IsNullOrEmpty(collectUrl))
			{
				Debug.LogWarning(":PSDeltaDNA: collect_url not found");
				return false;
			}
			if (string.IsNullOrEmpty(engageUrl))
			{
				Debug.LogWarning(":PSDeltaDNA: engage_url not found");
				return false;
			}

			return true;
		}

		public void SendEvent(string name, Func<EventBuilder, EventBuilder> setParams = null)
		{
			if (started)
			{
				// Every event carries platform "ANDROID"; setParams may add more parameters and
				// returns the builder that is recorded.
				var builder = new EventBuilder()
					.AddParam("platform", "ANDROID");
				if (setParams != null)
					builder = setParams(builder);
				DDNA.Instance.RecordEvent(name, builder);
				Debug.Log(":PSDeltaDNA: Sent event " + name);
			}
			else
			{
				Debug.LogWarning(":PSDeltaDNA: SendEvent: SDK not started");
			}
		}

		private static readonly string PF_KEY_FIRST_RUN = "DDSDK_FIRST_RUN";

		private void TriggerDefaultEvents()
		{
			// The flag defaults to 1, so the first call on a device finds it positive and stores
			// 0; later calls see 0 and do nothing.
			var firstRun = PlayerPrefs.GetInt(PF_KEY_FIRST_RUN, 1);
			if (firstRun > 0)
			{
				PlayerPrefs.SetInt(PF_KEY_FIRST_RUN, 0);
			}
		}

		private void SendNewPlayerEvent()
		{
			var name = "newPlayer";
			Func<EventBuilder, EventBuilder> setParams = parms =>
				parms
					.AddParam("userCountry", ClientInfo.CountryCode)
					.AddParam("userCoins", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.Player.UserVariables.Coins)
					.AddParam("userCredits", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.Player.UserVariables.Credits);
			SendEvent(name, setParams);
		}

		private void SendGameStartedEvent()
		{
			// Missing push tokens only produce warnings; the event is still sent with whatever
			// values DDNA holds.
			if (ClientInfo.Platform.Contains("IOS") && string.IsNullOrEmpty(DDNA.Instance.PushNotificationToken))
				Debug.LogWarning(":PSDeltaDNA: No Apple push notification token set, sending push notifications to iOS devices will be unavailable.");

			if (ClientInfo.Platform.Contains("ANDROID") && string.IsNullOrEmpty(DDNA.Instance.AndroidRegistrationID))
				Debug.LogWarning(":PSDeltaDNA: No Android registration id set, sending push notifications to Android devices will be unavailable.");

			var name = "gameStarted";
			Func<EventBuilder, EventBuilder> setParams = parms =>
				parms
					.AddParam("clientVersion", DDNA.Instance.ClientVersion)
					.AddParam("pushNotificationToken", DDNA.Instance.PushNotificationToken)
					.AddParam("androidRegistrationID", DDNA.Instance.AndroidRegistrationID)
					.AddParam("userLocale", ClientInfo.Locale);
			SendEvent(name, setParams);
		}

		private void SendClientDeviceEvent()
		{
			var name = "clientDevice";
			Func<EventBuilder, EventBuilder> setParams = parms =>
				parms
					.AddParam("deviceName", ClientInfo.DeviceName)
					.AddParam("deviceType", ClientInfo.DeviceType)
					.AddParam("hardwareVersion", ClientInfo.DeviceModel)
					.AddParam("operatingSystem", ClientInfo.OperatingSystem)
					.AddParam("operatingSystemVersion", ClientInfo.OperatingSystemVersion)
					.AddParam("manufacturer", ClientInfo.Manufacturer)
					.AddParam("timezoneOffset", ClientInfo.TimezoneOffset)
					.AddParam("userLanguage", ClientInfo.LanguageCode);
			SendEvent(name, setParams);
		}

		private void SendGameEndedEvent()
		{
			var name = "gameEnded";
			Func<EventBuilder, EventBuilder> setParams = parms =>
				parms
					.AddParam("deviceName", ScreenUtils.IsTabletDevice() ? "TABLET" : "PHONE");
			SendEvent(name, setParams);
		}
	}
} // namespace TaldaRio
