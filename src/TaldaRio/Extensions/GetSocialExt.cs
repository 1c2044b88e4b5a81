/*
 * Connects the game to the GetSocial SDK by initializing it, logging in a user tied to the
 * player's Talsavik id, then registering UI configuration, the "facebook" invite plugin, language
 * and an avatar-click handler. InitializeAndLogin calls itself again after a successful Init, logs
 * out any existing user, and hands off to TalsavikLogin, which drops the previous Talsavik
 * identity before logging in. Every path ends in OnComplete, which marks setup complete and runs
 * the caller's callback. Two static flags carry the shared state, and IsGetSocialReady combines
 * them.
 */
using System;
using GetSocialSdk.Core;
using TaldaRio;
using UnityEngine;

namespace TaldaRio.Extensions {
    public static class GetSocialExt {

        public const string ProviderTalsavik = "talsavik";

        public const string PropertyUserId = "userId";
        public const string PropertyDisplayName = "displayName";
        public const string PropertyAvatar = "avatar";

        public static bool IsGetSocialSetupComplete { get; private set; }

        public static bool IsGetSocialEnabled { get; private set; }

        /// <summary>
        /// For example, after a failed Init both flags end as enabled false and complete true, so
        /// this yields false.
        /// </summary>
        public static bool IsGetSocialReady { get { return IsGetSocialEnabled && IsGetSocialSetupComplete; } }

        #region GetSocial client integration API

        public static void OnReceivedGlobalProperties(this GetSocial getSocial) {}

        /// <summary>
        /// Resets the flags first so IsGetSocialReady stays false until OnComplete runs at the end
        /// of this sequence.
        /// </summary>
        private static void InitializeAndLogin(this GetSocial getSocial, string getSocialGameKey, Action onComplete = null) {
            IsGetSocialEnabled = true;
            IsGetSocialSetupComplete = false;
            
            if (!getSocial.IsInitialized) {  
                Log.D("GetSocial: game authentication started");
                getSocial.Init(
                    getSocialGameKey,
                    () => {
                        Log.D("GetSocial: Init() ok");
                        // Re-entering after Init succeeds makes IsInitialized true, so the second
                        // pass takes the login branch.
                        InitializeAndLogin(getSocial, getSocialGameKey, onComplete);
                    }, 
                    () => {
                        Log.D("GetSocial: Init() failed");
                        // Clearing the flag before OnComplete keeps IsGetSocialReady false even
                        // though setup is then marked complete.
                        IsGetSocialEnabled = false;
                        OnComplete(onComplete); 
                    });
            } else {                
                Log.D("GetSocial: sdk initialized, logging in");
                if (getSocial.IsUserLoggedIn) {
                    // Logging out first means TalsavikLogin finds no logged-in user and logs in
                    // with the current player's identity, rather than taking its early return.
                    getSocial.Logout(() => TalsavikLogin(getSocial, onComplete));
                } else {
                    getSocial.TalsavikLogin(onComplete);
                }
            }
        }

        private static void TalsavikLogin(this GetSocial getSocial, Action onComplete) {
            // A user who is still logged in skips identity handling, and only Setup and completion
            // run.
            if (getSocial.IsUserLoggedIn) {
                Log.D("GetSocial: user already authenticated, finished");
                getSocial.Setup();
                OnComplete(onComplete);
                return;
            }

            var client = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client;
            // A Talsavik id of 0 is treated as no valid player, and it disables the integration.
            if (client.GetPlayerTalsavikId() != 0L) {
          
                var userIdentity = IdentityInfo.CreateWithGenericInfo(
                    providerId: ProviderTalsavik,
                    providerUserId: "" + client.GetPlayerTalsavikId(),
                    displayName: client.GetPlayerName(),
                    avatarUrl: string.Format("https://game.example/api/game/{0}/user/{1}/picture", client.IdVideoGame, client.IdUser)
                );
                
                Log.D("GetSocial: verify user {0}", userIdentity);
                
                // Deferred so that it runs only after the identity removal below has finished,
                // whether that removal succeeded or failed.
                Action setupNewIdentity = () => {
                    // authenticate with GetSocial 
                    getSocial.Login(
                        userIdentity,
                        () => {
                            Log.D("GetSocial: Login() ok");
                            getSocial.Setup();
                            OnComplete(onComplete);
                        },
                        (error) => {
                            Log.D("GetSocial: Login() failed, error: {0}", error);
                            // A login failure still runs Setup and completes without clearing
                            // IsGetSocialEnabled, so readiness becomes true either way.
                            getSocial.Setup();
                            OnComplete(onComplete);
                        });
                };
                
                // remove previous association (authenticate with another Talsavik account)
                getSocial.RemoveUserIdentity(
                    ProviderTalsavik,
                    () => {
                        Log.D("GetSocial: removed previous user identity");
                        setupNewIdentity();
                    },
                    (error) => {
                        Log.D("GetSocial: error removing previous user identity ({0}) probably there simply wasn't one", error);
                        setupNewIdentity();
                    });
            } else {
                Log.W("GetSocial: can't verify PS user, userId is not valid: {0}. GetSocial is disabled", client.GetPlayerTalsavikId());
                IsGetSocialEnabled = false;
                OnComplete(onComplete);
            }
        }

        private static void Setup(this GetSocial getSocial) {

            getSocial.LoadTalsavikUiConfiguration();

            getSocial.RegisterPlugin("facebook", new FacebookInvitePlugin());
            
            getSocial.SetLanguage(Locales.GetInstance().LocaleCode);

            // Set handler for custom action by userId
            getSocial.SetOnUserAvatarClickListener(
                (getSocialId, source) => {

                    // Reads the Talsavik id stored at login. When it parses as a number, the
                    // GetSocial view closes and the game's profile request runs; otherwise nothing
                    // happens, and the listener returns true in both cases.
                    var providerUserId = getSocialId.GetIdForProvider(ProviderTalsavik);
                    long userId;
                    if (Int64.TryParse(providerUserId, out userId)) {
                        getSocial.CloseView(false);    
                        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.RequestUserProfile(userId, null);
                    }
                    return true;
                });
        }

        private static void LoadTalsavikUiConfiguration(this GetSocial getSocial) {
            getSocial.Configuration.SetConfiguration("getsocial-talsavik/getsocial-talsavik.json");
        }

        private static void OnComplete(Action action) {
            // Set before invoking the callback so that the callback already sees setup as
            // complete.
            IsGetSocialSetupComplete = true;
            if (action != null) {
                action();
            }
        }

        #endregion
    }
}
