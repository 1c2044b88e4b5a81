using System.Collections;

using UnityEngine;

namespace TaldaRio
{
	public partial class AdController
	{
		/// <summary>
		/// Runs once, in OnAwake of the instance (GameController creates it after the global
		/// properties arrived): hooks the login and ad events, reads how long the loading popup may
		/// stay ("ad_service.max_loading_popup_seconds", 10 by default; negative keeps it until
		/// the providers answer) and registers a provider for each network configured under
		/// "ad_service": one AdMob provider per bank of "ad_service.admob.banks", then TrialPay,
		/// VidCoin and Woobi. A provider that fails to set up is left out by InitializeProvider.
		/// </summary>
		private void Init()
		{
			SubscribeToEvents();

			maxAdLoadingPopupSeconds = GameController.GetGlobalInt("ad_service.max_loading_popup_seconds", 10);

			Hashtable services = GameController.GetGlobalDict("ad_service");
			if (services == null)
			{
				Debug.Log(":AD: No ad services in the global properties");
				return;
			}

			Hashtable admobBanks = GameController.GetGlobalDict("ad_service.admob.banks");
			if (admobBanks != null)
			{
				foreach (object bank in admobBanks.Keys)
				{
					string bankName = bank.ToString();
					InitializeProvider(() => new AdMobProvider(bankName));
				}
			}

			if (services.ContainsKey("trialpay"))
			{
				InitializeProvider(() => new TrialPayProvider());
			}

			if (services.ContainsKey("vidcoin"))
			{
				InitializeProvider(() => new VidCoinProvider());
			}

			if (services.ContainsKey("woobi"))
			{
				InitializeProvider(() => new WoobiProvider());
			}
		}
	}
}
