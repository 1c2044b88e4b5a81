using System;

namespace TaldaRio
{
	/// <summary>
	/// An ad network that AdController can ask for ads; providers are keyed by ProviderName, which
	/// the zone lists of the global properties name.
	/// </summary>
	public interface IAdProvider
	{
		event OnAdProviderReadyDelegate OnProviderReady;

		string ProviderName { get; }

		void Start();

		void OnLoginCompleted(bool firstLogin);

		/// <summary>
		/// Shows an ad of the zone and calls back with whether one was shown.
		/// </summary>
		void ShowAd(string zone, bool reward, Action<bool> callback);

		bool IsShowingAd();

		/// <summary>
		/// ShowAd as a continuation step (see Cont), so AdController can try providers in turn.
		/// </summary>
		Action<Action<bool>> ShowAdCont(string zone, bool reward)
		{
			return callback => ShowAd(zone, reward, callback);
		}
	}
}
