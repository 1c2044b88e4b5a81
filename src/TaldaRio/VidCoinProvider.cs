/*
 * Adapts the VidCoin video SDK to IAdProvider. The constructor reads the platform's game id and
 * default placement from global properties, creates a VidCoin GameObject, starts the SDK and
 * subscribes to its view events. PutConfiguration later sends the player's id, birth year and
 * gender once a positive Talsavik id is known. Every zone plays the default placement, and the
 * view events maintain the is_showing flag that IsShowingAd returns.
 */
using System;
using System.Collections.Generic;

namespace TaldaRio
{    
	public class VidCoinProvider : IAdProvider
	{
		private readonly string gameId;
		private readonly string defPlacement;		
		private UnityEngine.GameObject vidcoinGO;
		
		private bool is_showing;
		private bool isConfigured;
		
		public event OnAdProviderReadyDelegate OnProviderReady;

		public string ProviderName { get { return "vidcoin"; } }

		public VidCoinProvider()
		{
			var platform = GameController.Instance.Platform.ToLower();
			gameId = GameController.GetGlobalString("ad_service.vidcoin." + platform + ".gameID", string.Empty);
			defPlacement = GameController.GetGlobalString("ad_service.vidcoin." + platform + ".def_placement", string.Empty);
			// Construction fails with AdProviderInitException when either setting is null, before
			// any GameObject is created.
			if(gameId == null || defPlacement == null)
			{
				throw new AdProviderInitException("VidCoin: gameId or defPlacement are null");
			}
			
			vidcoinGO = new UnityEngine.GameObject("VidCoin");
			vidcoinGO.AddComponent<VidCoin>();
			VidCoin.StartWithGameId(gameId);
			VidCoin.OnCampaignsUpdate.Add(OnCampaignsUpdateEvent);
			VidCoin.OnViewWillAppear.Add(OnViewWillAppearEvent);
			VidCoin.OnViewDidDisappear.Add(OnViewDidDisappearEvent);
			VidCoin.OnDidValidateView.Add(OnDidValidateViewEvent);
			is_showing = false;
		}

		public void Start()
		{}

		public void OnLoginCompleted(bool firstLogin)
		{
			PutConfiguration();
		}

		/// <summary>
		/// Runs at most once per instance, and only when the Talsavik id is positive; later calls
		/// return without effect.
		/// </summary>
		private void PutConfiguration()
		{
			var client = GameController.Instance.Client;
			var talsavikId = client.GetPlayerTalsavikId();
			if(!isConfigured && talsavikId > 0)
			{
				var birthYear = client.Player.BirthYear;
				var gender = client.Player.Gender;
				var userDict = new Dictionary<string, string>()
				{
					{ "userGameId", talsavikId.ToString() },
				};
				// Birth year and gender are sent only when known; any known gender other than
				// Female is sent as MALE.
				if(birthYear > 0)
					userDict.Add("birthYear", birthYear.ToString());
				if(gender != Player.GenderType.Unknown)
					userDict.Add("gender", gender == Player.GenderType.Female ? "FEMALE" : "MALE");
				VidCoin.UpdateUserDictionary(userDict);
				// isConfigured is set before OnProviderReady is raised, so the ready event fires
				// at most once per instance.
				isConfigured = true;
				OnProviderReady();
			}
		}
		
		private void CacheAd(string zone)
		{
			PutConfiguration();
			var placement = defPlacement;
			var available = VidCoin.VideoIsAvailableForPlacement(placement);
		}

		public void ShowAd(string zone, bool reward, Action<bool> callback)
		{
			// Configuration is retried here, so a show request that arrives after the id becomes
			// positive still sends the user dictionary first.
			PutConfiguration();
			var hasAd = HasCachedAd(zone);
			if(hasAd != null && hasAd.Value)
			{
				var placement = defPlacement;
				VidCoin.PlayAdForPlacementCode(placement, true);
				// true means play was requested for an available video; false means VidCoin
				// reported no video for the placement.
				callback(true);
			}
			else
			{
				callback(false);
			}
		}
		
		private bool? HasCachedAd(string zone)
		{
			var placement = defPlacement;
			return VidCoin.VideoIsAvailableForPlacement(placement);
		}
		
		public bool IsShowingAd()
		{
			return is_showing;
		}
		
		private void OnCampaignsUpdateEvent()
		{
			UnityEngine.Debug.Log(":VIDCOIN: OnCampaignsUpdateEvent");
		}
		
		private void OnViewWillAppearEvent()
		{
			UnityEngine.Debug.Log(":VIDCOIN: OnViewWillAppearEvent");
			// is_showing becomes true when the video view appears and returns to false when it
			// disappears.
			is_showing = true;
		}
		
		private void OnViewDidDisappearEvent(Dictionary<string, object> info)
		{
			UnityEngine.Debug.Log(":VIDCOIN: OnViewDidDisappearEvent");
			is_showing = false;
		}
		
		private void OnDidValidateViewEvent(Dictionary<string, object> info)
		{
			UnityEngine.Debug.Log(":VIDCOIN: OnDidValidateViewEvent");
		}
	}
}
