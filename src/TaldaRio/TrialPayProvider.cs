/*
 * Adapts the TrialPay offer wall to IAdProvider. On a first login it configures TrialPay with the
 * player's id, age, gender and video game id, registers each zone from global properties, and
 * raises OnProviderReady. Later uses go through the trialpayIntegration property, which retries
 * that setup until it succeeds, and through WithParams, which reapplies the player parameters
 * before each action.
 */
using TaldaRio.Extensions;
using System;
using System.Collections;
using System.Diagnostics;

namespace TaldaRio
{
	public class TrialPayProvider : IAdProvider
	{
		private ITrialpayIntegration _trialpayIntegration;

		public event OnAdProviderReadyDelegate OnProviderReady;

		public string ProviderName { get { return "trialpay"; } }

		private ITrialpayIntegration trialpayIntegration { get { LazyInit(); return _trialpayIntegration; } }

		public void Start() {}

		public void OnLoginCompleted(bool firstLogin)
		{
			if (firstLogin)
			{
				LazyInit();
				// OnProviderReady is raised even when setup could not run yet because the player
				// ids were not available.
				if (OnProviderReady != null)
					OnProviderReady();
			}
		}

		private void LazyInit()
		{
			if (_trialpayIntegration != null)
				return;

			// If WithParams passes null (no Talsavik id or video game id yet), the field stays
			// null and the next access retries the whole setup.
			var trialPay = TrialpayIntegration.getInstance();
			WithParams(trialPay, trialPayWithParams =>
			{
				if (trialPayWithParams == null)
					return;

				trialPayWithParams.setVerbose(false);
				var trialpayData = GameController.GetGlobalDict("ad_service.trialpay.zones");
				foreach (DictionaryEntry entry in trialpayData)
				{
					// Only zone entries that hold both a touchpoint and a vic key are registered
					// and checked for availability; other entries are skipped.
					var zoneData = entry.Value as Hashtable;
					if (zoneData.ContainsKey("touchpoint") && zoneData.ContainsKey("vic"))
					{
						var zoneTouchpoint = zoneData["touchpoint"] as string;
						var vicValue = zoneData["vic"] as string;
						trialPayWithParams.registerVic(zoneTouchpoint, vicValue);
						trialPayWithParams.startAvailabilityCheck(zoneTouchpoint);
						DebugUtils.Log(":TRIALPAY: trialpay " + trialPayWithParams.getSdkVersion()
							+ " provider ready! vic=" + vicValue + ", touch=" + zoneTouchpoint);
					}
				}
				// The field is assigned only after every zone is registered, so the provider
				// counts as initialized only once setup has finished.
				this._trialpayIntegration = trialPayWithParams;
            });
		}
		
		private void WithParams(ITrialpayIntegration trialPay, Action<ITrialpayIntegration> f)
		{
			var client = GameController.Instance.Client;
			var talsavikId = client.GetPlayerTalsavikId();
			var age = client.Player.Age;
			// The first character of the upper-cased gender string is passed as the gender.
			var sex = client.Player.GenderUpper[0]; // use char
			var videoGameId = client.IdVideoGame;

			if (talsavikId <= 0 || videoGameId <= 0)
			{
				f(null);
				return;
			}

			// Format "00" pads to at least two digits, so id 7 becomes "07" while 1234 stays
			// "1234".
			var sid = talsavikId.ToString("00");
			trialPay.setSid(sid);
			trialPay.setAge(age);
			trialPay.setGender(sex);
			trialPay.setCustomParam("idVideoGame", videoGameId.ToString());
			UnityEngine.Debug.Log(":TrialPay: idVideoGame = " + videoGameId);
			f(trialPay);
		}

		private void WithParams(Action<ITrialpayIntegration> f)
		{
			// Reading the property runs LazyInit first, so right after setup the player parameters
			// are set once by LazyInit and again by this call.
			WithParams(trialpayIntegration, f);
		}

		private void CacheAd(string zone)
		{
			var zoneTouchpoint = "freeCoinsButton";
			
			WithParams(tp => tp.Map(t => t.startAvailabilityCheck(zoneTouchpoint)));
		}

		public void ShowAd(string zone, bool reward, Action<bool> callback)
		{
			var zoneTouchpoint = "freeCoinsButton";
			// The callback reports true right after open is called, not when the wall closes;
			// IsShowingAd reads the wall state from TrialpayIntegration.
			WithParams(tp => tp.Match(() => callback(false), t =>
				{
					t.open(zoneTouchpoint);
					callback(true);
				}));
		}

		private bool? HasCachedAd(string zone)
		{
			var zoneTouchpoint = "freeCoinsButton";
			return trialpayIntegration.Map(t => t.isAvailable(zoneTouchpoint));
		}

		public bool IsShowingAd()
		{
			return TrialpayIntegration.isWallOpen;
		}
	}
}
