// Stand-in for the GetSocial SDK (GetSocialSdk.Core.GetSocial and its nested ContentType). It implements the interface
// src declares (IGetSocial) with no native side: Init and Login succeed, no view is shown, leaderboards and saves are
// empty, and invites go through the plugins the game registers.
using System;
using System.Collections.Generic;

namespace GetSocialSdk.Core
{
    public class GetSocial : IGetSocial
    {
        public enum ContentType
        {
            Activity,
            Comment
        }

        private class StandInConfiguration : IConfiguration
        {
            public string ConfigurationFile { get; private set; }

            public void SetConfiguration(string configurationFile)
            {
                ConfigurationFile = configurationFile;
            }
        }

        private static GetSocial instance;

        private readonly IConfiguration configuration = new StandInConfiguration();
        private readonly Dictionary<string, IPlugin> plugins = new Dictionary<string, IPlugin>();
        private Action<int> onFriendsInvited;
        private Action onInviteFriendsIntent;
        private Action<UserIdentity> onUserIdentityUpdated;
        private string lastSave;

        public static GetSocial Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GetSocial();
                }
                return instance;
            }
        }

        public bool IsUserLoggedIn { get { return LoggedInUser != null; } }

        public bool IsInitialized { get; private set; }

        public bool IsViewOpened { get; private set; }

        public UserIdentity LoggedInUser { get; private set; }

        public IConfiguration Configuration { get { return configuration; } }

        /// <summary>
        /// Always 0 here, while the SDK reports the user's unread notifications; the listener given
        /// to SetOnUnreadNotificationsCountChangeListener is dropped as well.
        /// </summary>
        public int UnreadNotificationsCount { get { return 0; } }

        public string Version { get { return BuildConfig.UnitySdkVersion; } }

        public string ApiVersion { get { return BuildConfig.UnitySdkVersion; } }

        public string Environment { get { return "standin"; } }

        public string Language { get; private set; }

        /// <summary>
        /// The key is ignored, and onSuccess runs at once, before Init returns; onFailure is never
        /// called, although the SDK's Init can report failure through it.
        /// </summary>
        public void Init(string key, Action onSuccess = null, Action onFailure = null)
        {
            IsInitialized = true;
            if (onSuccess != null)
            {
                onSuccess();
            }
        }

        public void RegisterPlugin(string providerId, IPlugin plugin)
        {
            plugins[providerId] = plugin;
        }

        public ActivitiesViewBuilder CreateActivitiesView(string group, string tag)
        {
            return new ActivitiesViewBuilder(group, tag);
        }

        public void ShowView(string serializedViewBuilder, ViewBuilder.OnViewActionDelegate onViewAction = null)
        {
            // No view can be shown here, so none is opened.
            Log.D("GetSocial stand-in: view not shown: {0}", serializedViewBuilder);
        }

        public void CloseView(bool saveViewState)
        {
            IsViewOpened = false;
        }

        public void RestoreView()
        {
        }

        public void Login(IdentityInfo identityInfo, Action onSuccess, Action<string> onFailure)
        {
            if (identityInfo == null)
            {
                if (onFailure != null)
                {
                    onFailure("no identity");
                }
                return;
            }
            if (LoggedInUser == null)
            {
                LoggedInUser = new UserIdentity(identityInfo.DisplayName, identityInfo.AvatarUrl);
            }
            LoggedInUser.SetIdForProvider(identityInfo.ProviderId, identityInfo.ProviderUserId);
            if (onUserIdentityUpdated != null)
            {
                onUserIdentityUpdated(LoggedInUser);
            }
            if (onSuccess != null)
            {
                onSuccess();
            }
        }

        public void Login(string serializedIdentityInfo, Action onSuccess, Action<string> onFailure)
        {
            Login(IdentityInfo.Deserialize(serializedIdentityInfo), onSuccess, onFailure);
        }

        public void Logout(Action onComplete)
        {
            LoggedInUser = null;
            if (onComplete != null)
            {
                onComplete();
            }
        }

        public void AddUserIdentityInfo(string serializedIdentityInfo, Action onSuccess, Action<string> onFailure)
        {
            Login(serializedIdentityInfo, onSuccess, onFailure);
        }

        public void RemoveUserIdentity(string providerId, Action onSuccess, Action<string> onFailure)
        {
            if (LoggedInUser != null && LoggedInUser.RemoveIdForProvider(providerId))
            {
                if (onSuccess != null)
                {
                    onSuccess();
                }
            }
            else if (onFailure != null)
            {
                onFailure("no identity for provider " + providerId);
            }
        }

        public void RemoveUserIdentityInfo(string providerId, Action onSuccess, Action<string> onFailure)
        {
            RemoveUserIdentity(providerId, onSuccess, onFailure);
        }

        public void Save(string state, Action onSuccess = null, Action<string> onFailure = null)
        {
            lastSave = state;
            if (onSuccess != null)
            {
                onSuccess();
            }
        }

        public void GetLastSave(Action<string> onSuccess, Action<string> onFailure)
        {
            if (onSuccess != null)
            {
                onSuccess(lastSave ?? string.Empty);
            }
        }

        /// <summary>
        /// Always fails at once and posts nothing, whereas the SDK posts the activity to the feed
        /// and calls onSuccess.
        /// </summary>
        public void PostActivity(string text, byte[] image, string buttonText, string actionId, string[] tags, Action<string> onSuccess, Action onFailure)
        {
            if (onFailure != null)
            {
                onFailure();
            }
        }

        public void SetOnLayerChangeListener(Action onOpen, Action onClose)
        {
        }

        public void SetOnInviteFriendsListener(Action onInviteFriendsIntent, Action<int> onFriendsInvited)
        {
            this.onInviteFriendsIntent = onInviteFriendsIntent;
            this.onFriendsInvited = onFriendsInvited;
        }

        public void SetOnUserAvatarClickListener(OnUserAvatarClick onUserAvatarClick)
        {
        }

        public void SetOnAppAvatarClickListener(OnAppAvatarClick onAppAvatarClick)
        {
        }

        public void SetOnActivityActionClickListener(OnActivityActionClick onActivityActionClick)
        {
        }

        public void SetOnInviteButtonClickListener(OnInviteButtonClick onInviteButtonClick)
        {
        }

        public void SetOnUserGeneratedContentListener(OnUserGeneratedContent onUserGeneratedContent)
        {
        }

        public void SetOnReferralDataReceivedListener(OnReferralDataReceived onReferralDataReceived)
        {
        }

        public void SetOnUnreadNotificationsCountChangeListener(Action<int> onUnreadNotificationsCountChange)
        {
        }

        public void SetOnLoginRequestListener(Action onLoginRequest)
        {
        }

        public void SetUserIdentityChangedListener(Action<UserIdentity> onUserIdentityUpdated)
        {
            this.onUserIdentityUpdated = onUserIdentityUpdated;
        }

        public void SetLanguage(string languageCode)
        {
            Language = languageCode;
        }

        public string[] GetSupportedInviteProviders()
        {
            List<string> providers = new List<string>();
            foreach (KeyValuePair<string, IPlugin> plugin in plugins)
            {
                if (plugin.Value is IInvitePlugin && plugin.Value.IsAvailableForDevice())
                {
                    providers.Add(plugin.Key);
                }
            }
            return providers.ToArray();
        }

        /// <summary>
        /// referralData is ignored and null goes as the third argument of InviteFriends, so the
        /// invites carry no referral data, unlike the SDK's.
        /// </summary>
        public void InviteFriendsUsingProvider(string provider, string subject = null, string text = null,
            byte[] image = null, IDictionary<string, string> referralData = null)
        {
            IPlugin plugin;
            IInvitePlugin invitePlugin = plugins.TryGetValue(provider ?? string.Empty, out plugin) ? plugin as IInvitePlugin : null;
            if (invitePlugin == null || !invitePlugin.IsAvailableForDevice())
            {
                Log.W("GetSocial stand-in: no invite provider {0}", provider);
                return;
            }
            if (onInviteFriendsIntent != null)
            {
                onInviteFriendsIntent();
            }
            invitePlugin.InviteFriends(subject, text, null, image,
                (requestId, invited) =>
                {
                    if (onFriendsInvited != null)
                    {
                        onFriendsInvited(invited != null ? invited.Count : 0);
                    }
                },
                () => Log.D("GetSocial stand-in: invite with {0} cancelled", provider),
                error => Log.W("GetSocial stand-in: invite with {0} failed: {1}", provider, error));
        }

        /// <summary>
        /// Fails for every id, while the list queries below succeed with an empty JSON array; the
        /// SDK answers with the leaderboard's data from its servers.
        /// </summary>
        public void GetLeaderboard(string leaderboardId, Action<string> onSuccess, Action<string> onFailure = null)
        {
            if (onFailure != null)
            {
                onFailure("no leaderboard " + leaderboardId);
            }
        }

        public void GetLeaderboards(HashSet<string> leaderboardIds, Action<string> onSuccess, Action<string> onFailure = null)
        {
            if (onSuccess != null)
            {
                onSuccess("[]");
            }
        }

        public void GetLeaderboards(int offset, int count, Action<string> onSuccess, Action<string> onFailure = null)
        {
            if (onSuccess != null)
            {
                onSuccess("[]");
            }
        }

        public void GetLeaderboardScores(string leaderboardId, int offset, int count, LeaderboardScoreType scoreType, Action<string> onSuccess, Action<string> onFailure = null)
        {
            if (onSuccess != null)
            {
                onSuccess("[]");
            }
        }

        /// <summary>
        /// The score is dropped and onFailure runs, whereas the SDK submits the score and calls
        /// onSuccess.
        /// </summary>
        public void SubmitLeaderboardScore(string leaderboardId, int score, Action<int> onSuccess = null, Action onFailure = null)
        {
            if (onFailure != null)
            {
                onFailure();
            }
        }

        /// <summary>
        /// getSocialUserId is ignored: the answer is the logged-in user's id for that provider, or
        /// onFailure when nobody is logged in, whereas the SDK looks the id up for the given user.
        /// </summary>
        public void GetExternalId(string provider, string getSocialUserId, Action<string> onSuccess, Action<string> onFailure)
        {
            string id = LoggedInUser != null ? LoggedInUser.GetIdForProvider(provider) : null;
            if (id != null)
            {
                if (onSuccess != null)
                {
                    onSuccess(id);
                }
            }
            else if (onFailure != null)
            {
                onFailure("no id for provider " + provider);
            }
        }
    }
}
