/*
 * Declares the contract for the social SDK facade: initialization, view display, login and
 * identity management, saved state, activity posting, listener registration, invites and
 * leaderboard queries. Most operations report their outcome through success and failure callbacks.
 * Many pass serialized strings instead of typed objects, so callers parse results themselves. Two
 * enums define leaderboard score filters and sort directions.
 */
using System.Collections.Generic;

namespace GetSocialSdk.Core
{
	using System;

	public interface IGetSocial
	{
		bool IsUserLoggedIn { get; }
		bool IsInitialized { get; }
		UserIdentity LoggedInUser { get; }
		IConfiguration Configuration { get; }
		int UnreadNotificationsCount { get; }
		string Version { get; }
		string ApiVersion { get; }
		string Environment { get; }

		/// <summary>
		/// Both callbacks default to null, so a caller may pass only the key.
		/// </summary>
		void Init (string key, Action onSuccess = null, Action onFailure = null);

		void RegisterPlugin (string providerId, IPlugin plugin);

		/// <summary>
		/// The view arrives as a serialized builder string, and the action callback is optional.
		/// </summary>
		void ShowView (string serializedViewBuilder, ViewBuilder.OnViewActionDelegate onViewAction = null);

		void CloseView(bool saveViewState);

		void RestoreView ();

		void Login (string serializedIdentityInfo, Action onSuccess, Action<string> onFailure);

		void Logout (Action onComplete);

		void AddUserIdentityInfo (string serializedIdentityInfo, Action onSuccess, Action<string> onFailure);

		void RemoveUserIdentityInfo (string providerId, Action onSuccess, Action<string> onFailure);

		void Save (string state, Action onSuccess = null, Action<string> onFailure = null);

		void GetLastSave (Action<string> onSuccess, Action<string> onFailure);

		/// <summary>
		/// The failure callback here takes no argument, unlike the string-carrying failure
		/// callbacks of the login and identity calls.
		/// </summary>
		void PostActivity (string text, byte[] image, string buttonText, string actionId, string[] tags, Action<string> onSuccess, Action onFailure);

		void SetOnLayerChangeListener (Action onOpen, Action onClose);

		void SetOnInviteFriendsListener (Action onInviteFriendsIntent, Action<int> onFriendsInvited);

		void SetOnUserAvatarClickListener (OnUserAvatarClick onUserAvatarClick);

		void SetOnAppAvatarClickListener (OnAppAvatarClick onAppAvatarClick);

		void SetOnActivityActionClickListener (OnActivityActionClick onActivityActionClick);

		void SetOnInviteButtonClickListener (OnInviteButtonClick onInviteButtonClick);

		void SetOnUserGeneratedContentListener (OnUserGeneratedContent onUserGeneratedContent);

		void SetOnReferralDataReceivedListener (OnReferralDataReceived onReferralDataReceived);
        
        void SetOnUnreadNotificationsCountChangeListener(Action<int> onUnreadNotificationsCountChange);

		void SetOnLoginRequestListener (Action onLoginRequest);

		void SetUserIdentityChangedListener (Action<UserIdentity> onUserIdentityUpdated);

		void SetLanguage (string languageCode);

		string[] GetSupportedInviteProviders ();

		/// <summary>
		/// Only provider is required; subject, text, image and referralData default to null.
		/// </summary>
		void InviteFriendsUsingProvider (string provider, string subject = null, string text = null, 
		                                        byte[] image = null, IDictionary<string,string> referralData = null);

		void GetLeaderboard(string leaderboardId, Action<string> onSuccess, Action<string> onFailure = null);

		void GetLeaderboards(HashSet<string> leaderboardIds, Action<string> onSuccess, Action<string> onFailure = null);

		/// <summary>
		/// This overload pages by offset and count, while the other overload fetches an explicit
		/// set of ids.
		/// </summary>
		void GetLeaderboards(int offset, int count, Action<string> onSuccess, Action<string> onFailure = null);

		void GetLeaderboardScores(string leaderboardId, int offset, int count, LeaderboardScoreType scoreType, Action<string> onSuccess, Action<string> onFailure = null);

		/// <summary>
		/// Success yields an int rather than the string other leaderboard calls return, and both
		/// callbacks may be omitted.
		/// </summary>
		void SubmitLeaderboardScore(string leaderboardId, int score, Action<int> onSuccess = null, Action onFailure = null);

		void GetExternalId (string provider, string getSocialUserId, Action<string> onSuccess, Action<string> onFailure);

	}

	/// <summary>
	/// Values start at 1, so a default-initialized LeaderboardScoreType (0) matches no named
	/// member.
	/// </summary>
	public enum LeaderboardScoreType
	{
		World = 1,
		Following = 2,
		Others = 3
	}

	/// <summary>
	/// Ascending is 0, so an uninitialized LeaderboardDirection reads as Ascending.
	/// </summary>
	public enum LeaderboardDirection
	{
		Ascending	= 0,
		Descending	= 1
	}

}
