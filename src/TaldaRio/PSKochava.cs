/*
 * Reports install and retention milestones to Kochava. It initializes Kochava with a per-platform
 * app id from global properties and stores a new player's registration date in PlayerPrefs. It
 * sends one-time events on registration, on a login exactly 3 or 7 days later, and on the first
 * completed purchase. The login and purchase subscriptions made in OnStart are removed in
 * OnShutdown.
 */
using System;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class PSKochava : PersistentSingleton<PSKochava, HideInHierarchy>
	{
		protected override void OnStart()
		{
			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLoginCompleted += OnLoginCompleted;
			PersistentSingleton<StoreController, HideInHierarchy>.Instance.PurchaseCallback += OnPurchase;
		}

		protected override void OnShutdown()
		{
			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Map(inst =>
				inst.OnLoginCompleted -= OnLoginCompleted
			);
			PersistentSingleton<StoreController, HideInHierarchy>.Instance.Map(inst =>
				inst.PurchaseCallback -= OnPurchase
			);
		}

		public void OnReceivedGlobalProperties()
		{
			var platform = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Platform.ToLower();
			// For example, platform "Android" looks up tracking.kochava.android.app_id.
			var appId = GameController.GetGlobalString("tracking.kochava." + platform + ".app_id", string.Empty);
			Kochava.Initialize(appId, false, false, false, false);
		}

		private bool TrackedRegistration()
		{
			return PlayerPrefs.HasKey("PSKochava.registration_date");
		}

		public void OnPurchase(string result, StoreController.PaymentReceipt receipt)
		{
			// first_purchase is sent only for players whose registration date was recorded on this
			// device.
			if (result == "completed" && TrackedRegistration()) {
				SendEventOnce("first_purchase", string.Empty);
			}
		}

		public void OnInviteFriends()
		{
			SendEvent("invite_friends", string.Empty);
		}

		private void OnLoginCompleted()
		{
			if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IsNewPlayer)
			{
				PlayerPrefs.SetString("PSKochava.registration_date", DateTime.Today.ToString());
				SendEventOnce("new_user", string.Empty);
			}
			else
			{
				DateTime registration;
				if (TrackedRegistration() && DateTime.TryParse(PlayerPrefs.GetString("PSKochava.registration_date", string.Empty), out registration))
				{
					// This counts whole elapsed days, so a player registered on the 1st who logs
					// in on the 4th gets 3 and fires login_3d; only exactly 3 or 7 count, so a
					// login on day 5 fires nothing.
					int day = (DateTime.Now - registration).Days;
					if (day == 3) {
						SendEventOnce("login_3d", string.Empty);
					} else if (day == 7) {
						SendEventOnce("login_7d", string.Empty);
					}
				}
			}
		}

		private void SendEventOnce(string evt, string data)
		{
			var key = "PSKochava_sent_" + evt;
			// The flag is stored before the event is fired, so each event name is sent at most
			// once per device.
			if(PlayerPrefs.GetInt(key, 0) == 0) {
				PlayerPrefs.SetInt(key, 1);
				SendEvent(evt, data);
			}
		}

		private void SendEvent(string evt, string data)
		{
			Debug.Log(":PSKOCH: Sending event " + evt);
			Kochava.FireEvent(evt, data);
		}
	}
}
