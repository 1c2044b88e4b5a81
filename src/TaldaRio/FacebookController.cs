/*
 * Wraps the Facebook SDK for the game: initialization, login, Graph API calls, permission checks,
 * app invites and feed or score posts. After a successful FB.Init, it fetches the app namespace
 * over HTTP into the static Namespace and reads the launch deep link into DeepLink and
 * DeepLinkArgs. Permission-gated work goes through CheckScopeAndRun, which queries granted
 * permissions, may ask the player, logs in again with the missing scope and checks once more
 * before running the action. The static Post and Share helpers find the live controller through
 * GameController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Core;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class FacebookController : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Set to true when SendInvitation starts. It is cleared when the request fails, or on
        /// success only when the confirmation popup is destroyed.
        /// </summary>
        public bool isSendingInvitation = false;

        /// <summary>
        /// Backing delegate for PlayerHasLoggedInFacebook; OnLoggedIn raises it once a session is
        /// confirmed.
        /// </summary>
        private event PlayerLoggedInFacebookEventHandler playerLoggedInFacebook;
        public event PlayerLoggedInFacebookEventHandler PlayerHasLoggedInFacebook
        {
            add
            {
                this.playerLoggedInFacebook += value;
            }
            remove
            {
                this.playerLoggedInFacebook -= value;
            }
        }
        /// <summary>
        /// Set from the app info reply, falling back to GameName when the reply has no namespace
        /// entry. It stays unset until that reply arrives, or if the request fails, and PostFeed
        /// and PostOpenGrahStory do nothing while it is empty.
        /// </summary>
        public static string Namespace
        {
            get;
            private set;
        }
        public static string GameName
        {
            get;
            private set;
        }
        /// <summary>
        /// Static, so subscribers are not tied to one controller; ParseDeepLink raises it with the
        /// previous and the new DeepLink.
        /// </summary>
        private static event OnDeepLinkChangedDelegate deepLinkChanged;
        public static event OnDeepLinkChangedDelegate OnDeepLinkChanged
        {
            add
            {
                FacebookController.deepLinkChanged = (OnDeepLinkChangedDelegate)Delegate.Combine(FacebookController.deepLinkChanged, value);
            }
            remove
            {
                FacebookController.deepLinkChanged = (OnDeepLinkChangedDelegate)Delegate.Remove(FacebookController.deepLinkChanged, value);
            }
        }
        public static bool IsInitialized
        {
            get
            {
                return FB.IsInitialized;
            }
        }
        public static bool IsLoggedIn
        {
            get
            {
                return FB.IsLoggedIn;
            }
        }
        public static string AppId
        {
            get
            {
                return FB.AppId;
            }
        }
        public static string AccessToken
        {
            get
            {
                return FB.AccessToken;
            }
        }
        public static DateTime AccessTokenExpiresAt
        {
            get
            {
                return FB.AccessTokenExpiresAt;
            }
        }
        /// <summary>
        /// Null when the received text could not be parsed as a Uri; ClearDeepLinkData also resets
        /// it.
        /// </summary>
        public static Uri DeepLink
        {
            get;
            private set;
        }
        /// <summary>
        /// Query arguments of the deep link, or of the link held in its target_url argument; null
        /// when any step of that lookup yields nothing.
        /// </summary>
        public static Dictionary<string, string> DeepLinkArgs
        {
            get;
            private set;
        }

        /// <summary>
        /// GameName is set before FB.Init so the Namespace fallback has a value. onComplete runs
        /// whether or not the SDK ended up initialized; the app info request and deep link read
        /// happen only on success.
        /// </summary>
        public void Init(Facebook.InitDelegate onComplete, string appId)
        {
            GameName = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.gameName;
            FB.Init(delegate
            {
                if (IsInitialized == true)
                {
                    RequestFacebookAppInfo();
                    ParseDeepLink();
                }
                onComplete.Invoke();
                return;
            }
            , appId, true, true, true, false, true, null, null);
            return;
        }
        public void RequestFacebookAppInfo()
        {
            // The request URL is the configured Graph base URL with the app id appended. A reply
            // that fails to parse is logged and leaves Namespace unchanged.
            var req = BaseSettings<ProjectSettings>.GetInstance().FacebookSettings.GraphUrl + AppId;
            var httpClient = PersistentSingleton<HTTPClient, HideInHierarchy>.GetInstance();
            httpClient.Get(req, delegate(string info)
            {
                try
                {
                    var jsonHashTable = XUPorterJSON.MiniJsonExtensions.hashtableFromJson(info);
                    Namespace = jsonHashTable != null && jsonHashTable.ContainsKey("namespace") ? jsonHashTable["namespace"] as string : GameName;
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError("www:" + req + " FB ERROR: " + info + " exception: " + e);
                }
            }, delegate(string error)
            {
                UnityEngine.Debug.LogError("www:" + req + " FB ERROR (http error): " + error);
            }, 30);
            return;
        }
        /// <summary>
        /// Clears both values without raising OnDeepLinkChanged.
        /// </summary>
        public static void ClearDeepLinkData()
        {
            DeepLink = null;
            DeepLinkArgs = null;
            return;
        }
        private void ParseDeepLink()
        {
            FB.GetDeepLink(delegate(FBResult fbResult)
            {
                UnityEngine.Debug.Log(":FB: Deep link received: " + fbResult.Text);
                try
                {
                    var oldDeepLink = DeepLink;
                    DeepLink = UriUtils.TryParseUri(fbResult.Text);
                    // A link whose scheme contains talsavik or whose host contains talsavik.com is
                    // read directly for its query arguments. Any other link is treated as a
                    // wrapper: its target_url argument is parsed as a Uri and that Uri's query
                    // arguments are used. A missing argument or an unparseable value at any step
                    // yields null through NullChain.
                    if (DeepLink != null && (DeepLink.Scheme.Contains("talsavik") == true || DeepLink.Host.Contains("talsavik.com") == true))
                    {
                        DeepLinkArgs = DeepLink.NullChain(link => UriUtils.TryParseQueryArgs(DeepLink, true));
                    }
                    else
                    {
                        DeepLinkArgs = DeepLink
                        .NullChain(link => UriUtils.TryParseQueryArgs(DeepLink, true))
                        .NullChain(args => args.GetOrDefault("target_url", null))
                        .NullChain(uri => UriUtils.TryParseUri(uri))
                        .NullChain(uri => UriUtils.TryParseQueryArgs(uri, true));
                    }
                    // Raised even when the link is null or unchanged. An exception earlier in the
                    // block skips it and is only logged as a warning, by which point DeepLink may
                    // already hold the new value.
                    if (deepLinkChanged != null)
                    {
                        deepLinkChanged(oldDeepLink, DeepLink);
                    }
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning(e + ", facebook error:" + fbResult.Error);
                }
            })
            ;
            return;
        }
        #region Login

        public void Login(string scope, Facebook.FacebookDelegate callback = null)
        {
            // Every login result, failed or not, is queued to the game client as an
            // OnFacebookLoginComplete server command carrying its error and text, before the
            // optional callback runs.
            FB.Login(scope, result => 
            {
                //Firing Login event on sfs
                BaseEvent _event = new BaseEvent("Event", new Hashtable()
                {
                    {"error", result.Error},
                    {"text", result.Text}
                });
                PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.AddServerCommand(new ServerCommand("OnFacebookLoginComplete", _event));

                if (callback != null)
                    callback(result);
            });
            return;
        }
        public void Logout()
        {
            FB.Logout();
            return;
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// If the SDK already reports a session, the login event is raised at once. Otherwise a
        /// login with the configured permissions starts, and LoginCallback raises the event only if
        /// a session exists afterwards.
        /// </summary>
        private void OnInitComplete()
        {
            UnityEngine.Debug.Log("Facebook init complete.");
            if (IsLoggedIn == true)
            {
                OnLoggedIn();
            }
            else
            {
                var settings = BaseSettings<ProjectSettings>.GetInstance();
                Login(settings.FacebookSettings.Permissions, LoginCallback);
            }
            return;
        }
        private void LoginCallback(FBResult result)
        {
            if (IsLoggedIn == true)
            {
                OnLoggedIn();
            }
            return;
        }
        private void OnLoggedIn()
        {
            UnityEngine.Debug.Log("Logged in. ID: " + FB.UserId);
            if (this.playerLoggedInFacebook != null)
            {
                this.playerLoggedInFacebook();
            }
            return;
        }
        private void LogCallback(FBResult response)
        {
            UnityEngine.Debug.Log(response.Text);
            return;
        }

        #endregion

        #region API

        public void API(string query, Facebook.HttpMethod method, Facebook.FacebookDelegate callback = null, Dictionary<string, string> formData = null)
        {
            FB.API(query, method, callback, formData);
            return;
        }

        #endregion

        #region Permissions

        /// <summary>
        /// Splits on commas and drops empty entries without trimming: "a,,b" gives a and b, while
        /// "a, b" gives a and " b".
        /// </summary>
        public List<string> SplitScope(string scope)
        {
            var scopes = new List<string>();
            scopes.AddRange(scope.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            return scopes;
        }

        /// <summary>
        /// Returns true as soon as any scope lacks its facebook.reminder.permissions key in
        /// PlayerPrefs; an empty scope string returns false. Example: with only email remembered,
        /// "email,user_friends" returns true.
        /// </summary>
        public bool ShouldAskForPermission(string scope)
        {
            var scopes = SplitScope(scope);
            var result = false;
            foreach (var s in scopes)
            {
                var value = UnityEngine.PlayerPrefs.HasKey(string.Format("facebook.reminder.permissions.{0}", s));
                if (value == false)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Stores 1 for each scope; ShouldAskForPermission checks only that the key exists, not its
        /// value.
        /// </summary>
        public void RememberScopePermission(string scope)
        {
            var scopes = SplitScope(scope);
            foreach (var s in scopes)
            {
                UnityEngine.PlayerPrefs.SetInt(string.Format("facebook.reminder.permissions.{0}", s), 1);
            }
            return;
        }

        /// <summary>
        /// Keeps the configured permissions first, then appends requested scopes not already
        /// present. Example: settings "email,public_profile" and scope "user_friends,email" give
        /// "email,public_profile,user_friends".
        /// </summary>
        public string MergeScope(string scope)
        {
            var settings = BaseSettings<ProjectSettings>.GetInstance();
            var enableScopes = SplitScope(settings.FacebookSettings.Permissions);
            var requestScopes = SplitScope(scope);
            foreach (var r in requestScopes)
            {
                if (enableScopes.Contains(r) == false)
                {
                    enableScopes.Add(r);
                }
            }
            return string.Join(",", enableScopes.ToArray());
        }

        /// <summary>
        /// Reports true only if none of the requested scopes is listed with a status other than
        /// "granted". A scope missing from the response counts as not granted. Any error or unreadable
        /// reply reports false.
        /// </summary>
        public void CheckScope(string scope, Action<bool> result)
        {
            API("/v2.0/me/permissions", Facebook.HttpMethod.GET,
            r =>
            {
                // A reply with an error or empty text leaves data null, which reports false.
                Dictionary<string, object> data = null;
                if (string.IsNullOrEmpty(r.Error) == true)
                {
                    data = string.IsNullOrEmpty(r.Error) == true && string.IsNullOrEmpty(r.Text) == false ? Facebook.MiniJSON.Json.Deserialize(r.Text) as Dictionary<string, object> : null;
                }
                var permissions = data != null ? data["data"] as List<object> : null;
                if (permissions != null)
                {
                    var sucess = true;
                    var scopes = SplitScope(scope);
                    var granted = new List<string>();
                    // Collects every granted permission, and stops early when a requested one is
                    // listed with another status.
                    foreach (Dictionary<string, object> p in permissions)
                    {
                        if (p != null && (string)p["status"] == "granted")
                        {
                            granted.Add((string)p["permission"]);
                        }
                        if (p != null &&
                            scopes.Contains((string)p["permission"]) == true &&
                            (string)p["status"] != "granted")
                        {
                            sucess = false;
                            break;
                        }
                    }
                    // Also requires each requested scope to appear as granted. Example: asking for
                    // "user_friends,publish_actions" when only user_friends is granted gives
                    // false. An empty scope string passes whenever the reply is readable.
                    result(sucess && scopes.TrueForAll(s => granted.Contains(s)));
                }
                else
                {
                    result(false);
                }
            }, null);
            return;
        }

        #endregion

        /// <summary>
        /// The scene's reminder check under the key facebook.postpermission decides whether action
        /// runs. The localized post-permission text is shown unless verifyMessage is given.
        /// </summary>
        public void CheckAndRunPostPermission(Action action, string verifyMessage = null)
        {
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().CurrentScene.CheckReminderAndRun(
                !string.IsNullOrEmpty(verifyMessage) ? verifyMessage : PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("Facebook.AskForPostPermission"),
                "facebook.postpermission",
                action,
                null
            );
            return;
        }
        /// <summary>
        /// When every scope is already remembered, the action runs with no prompt. Otherwise the
        /// player is asked: accepting runs the action and, if the player chose to remember, stores
        /// each scope so later calls skip the prompt; declining calls onFail.
        /// </summary>
        private void CheckAndRunRemember(string scope, string verifyMessage, Action action, Action onFail)
        {
            if (ShouldAskForPermission(scope) == true)
            {
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().CurrentScene.ShowMessageRemember(
                !string.IsNullOrEmpty(verifyMessage) ? verifyMessage : PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("Facebook.PermissionError"),
                null,
                (accept, remember) =>
                {
                    if (accept == true)
                    {
                        action();
                        if (remember == true)
                        {
                            RememberScopePermission(scope);
                        }
                    }
                    else if (onFail != null)
                    {
                        onFail();
                    }
                },
                null
                );
            }
            else
            {
                action();
            }
            return;
        }

        /// <summary>
        /// A granted scope runs action at once. Otherwise it logs in again, asking for the scope
        /// merged with the configured permissions unless mergeScope is false, and then checks
        /// permissions anew, since a login without error does not mean the scope was granted. A
        /// login error or a scope that is still missing shows ShowScopeError when showError is
        /// true, then calls onFail.
        /// </summary>
        public void CheckScopeAndRun(string scope, Action action, Action onFail = null, bool showError = true, bool verify = false, string verifyMessage = null, bool mergeScope = true)
        {
            CheckScope(scope, result =>
            {
                if (result == true)
                {
                    action();
                }
                else
                {
                    Action permissionAction = () =>
                    {
                        Login(!mergeScope ? scope : MergeScope(scope),
                        fbResult =>
                        {
                            if (string.IsNullOrEmpty(fbResult.Error) == true)
                            {
                                CheckScope(scope, result2 =>
                                {
                                    if (result2 == true)
                                    {
                                        action();
                                    }
                                    else
                                    {
                                        if (showError == true)
                                        {
                                            ShowScopeError(scope);
                                        }
                                        if (onFail != null)
                                        {
                                            onFail();
                                        }
                                    }
                                });
                            }
                            else
                            {
                                if (showError == true)
                                {
                                    ShowScopeError(scope);
                                }
                                if (onFail != null)
                                {
                                    onFail();
                                }
                            }
                        });
                    };
                    // With verify, the player first confirms through CheckAndRunRemember;
                    // declining there calls onFail without showing the scope error.
                    if (verify == true)
                    {
                        CheckAndRunRemember(scope, verifyMessage, permissionAction, onFail);
                    }
                    else
                    {
                        permissionAction();
                    }
                }
            });
            return;
        }
        /// <summary>
        /// Each scope gets its own localized text under Facebook.PermissionError plus the scope
        /// name. The texts are joined with commas and passed into the general
        /// Facebook.PermissionError message.
        /// </summary>
        public void ShowScopeError(string scope)
        {
            var scopes = SplitScope(scope);
            var errors = new List<string>();
            foreach (var s in scopes)
            {
                errors.Add(PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get(string.Format("Facebook.PermissionError.{0}", s)));
            }
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().CurrentScene.ShowMessage(
                PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("Facebook.PermissionError", string.Join(", ", errors.ToArray()))
            );
            return;
        }


        /// <summary>
        /// Needs user_friends, with no error dialog, no prompt and no merged login scopes. The raw
        /// Graph reply goes to callback; it holds name, id and a 100-pixel-wide picture for each
        /// friend, with a limit of 1000.
        /// </summary>
        public void ListInvitableFriends(Facebook.FacebookDelegate callback, Action onFail)
        {
            CheckScopeAndRun(
                "user_friends",
                () =>
                {
                    API("/v2.0/me/invitable_friends?fields=name,id,picture.width(100)&limit=1000", Facebook.HttpMethod.GET, callback);
                },
                onFail,
                false,
                false,
                null,
                false);
            return;
        }

        public void SendInvitation(string message, string[] to, Action<bool> callback)
        {
            isSendingInvitation = true;

            // Success means the reply parses as JSON and has none of the error_code, cancelled,
            // error or error_message keys. callback(true) runs right away, while the flag stays
            // set until the success popup, which shows the recipient count, is destroyed.
            Facebook.FacebookDelegate fDelegate = fbresult =>
            {
                var hashInvite = XUPorterJSON.MiniJsonExtensions.hashtableFromJson(fbresult.Text);
                var success = hashInvite != null && !hashInvite.Contains("error_code") && !hashInvite.Contains("cancelled") &&
                              !hashInvite.Contains("error") && !hashInvite.Contains("error_message");
                if (success)
                {
                    var scene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;
                    scene.OpenPopup<PopupError>(p =>
                    {
                        p.SetText(PersistentSingleton<Locales, HideInHierarchy>.GetInstance()
                            .Get("PopupError.InviteFriendsSuccess", to.Length));
                        p.SetFeedback(PopupError.FeedbackType.Ok);
                        p.OnPreDestroy = (popup) =>
                        {
                            isSendingInvitation = false;
                        };
                    });
                    callback(true);
                }
                else
                {
                    callback(false);
                    isSendingInvitation = false;
                }
            };
            FB.AppRequest(message, to, null, null, null, string.Empty, string.Empty, fDelegate);
            // Reported as soon as the request is sent, before and regardless of its outcome.
            PersistentSingleton<PSKochava, HideInHierarchy>.Instance.OnInviteFriends();
        }

        public static void PostFeed(string title, string description, Facebook.FacebookDelegate fDelegate = null)
        {
            // Does nothing unless the player is logged in, the controller exists and Namespace is
            // known. The feed link is the app page built from Namespace, and the picture path
            // joins the static content server URL with the game's logo name.
            if (IsLoggedIn == true && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null &&
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null && string.IsNullOrEmpty(Namespace) == false)
            {
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController.CheckAndRunPostPermission(
                () =>
                {
                    var link = "https://apps.facebook.com/" + Namespace;
                    var picture = GameController.GetGlobalString("static_content_server_url") + "/images/logos/" + PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().gameName + ".png";
                    var caption = string.Empty;
                    var voidAction = string.Empty;
                    var mediaSource = string.Empty;
                    var actionText = string.Empty;
                    var actionLink = string.Empty;
                    var reference = string.Empty;
                    FB.Feed(voidAction, link, title, caption, description, picture, mediaSource, actionText, actionLink, reference, null, fDelegate ?? (r =>
                    {
                        UnityEngine.Debug.Log("Result[FEED]: (" + r.Text + ") [" + r.Error + "] ");
                    }));
                }
            , null);
            }
            return;
        }
        public static void PostScore(long score)
        {
            if (IsLoggedIn == true && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null &&
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null)
            {
                var fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;
                // Uses CheckScope rather than CheckScopeAndRun, so a missing publish_actions
                // permission skips the post instead of starting a login.
                fbController.CheckScope("publish_actions",
                success =>
                {
                    if (success == true)
                    {
                        fbController.API("/v2.0/me/scores", Facebook.HttpMethod.POST,
                        r =>
                        {
                            UnityEngine.Debug.Log("Result[SCR]: (" + r.Text + ") [" + r.Error + "] ");
                        }, new Dictionary<string, string>()
                        {
                            {"score", score.ToString()}
                        });
                    }
                }
                );
            }
            return;
        }
        public static void PostAchievement(string achievement)
        {
            if (IsLoggedIn == true && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null &&
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null)
            {
                var fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;
                // Unlike PostScore, no permission check is made before posting; the reply is only
                // logged.
                fbController.API("/v2.0/me/achievements", Facebook.HttpMethod.POST,
                r =>
                {
                    UnityEngine.Debug.Log("Result[ACH]: (" + r.Text + ") [" + r.Error + "] ");
                }, new Dictionary<string, string>()
                {
                    {"achievement", achievement}
                });
            }
            return;
        }
        public static void PostOpenGrahStory(string action, Dictionary<string, string> ogDict)
        {
            if (IsLoggedIn == true && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null &&
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null && string.IsNullOrEmpty(Namespace) == false)
            {
                var fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;
                // The action is namespaced under the app: Namespace mygame and action play post to
                // /v2.0/me/mygame:play, with ogDict as form data.
                fbController.API("/v2.0/me/" + Namespace + ":" + action, Facebook.HttpMethod.POST,
                r =>
                {
                    UnityEngine.Debug.Log("Result[OG]: (" + r.Text + ") [" + r.Error + "] ");
                }, ogDict);
            }
            return;
        }

        public static void ShareStandard(Facebook.FacebookDelegate fDelegate = null)
        {
            var gameName = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.gameName;
            // The game name chupate is replaced by luno before capitalizing, and the result fills
            // both localized texts.
            gameName = StringUtils.Capitalize(gameName.Equals("chupate") ? "luno" : gameName);
            var title = PersistentSingleton<Locales, HideInHierarchy>.Instance.Get("FacebookFeed.placeholder1-title", gameName);
            var description = PersistentSingleton<Locales, HideInHierarchy>.Instance.Get("FacebookFeed.placeholder1-body", gameName);
            PostFeed(title, description, fDelegate ?? (r =>
            {
                // Without a caller delegate, the share is reported to the lobby as social.share
                // only when the reply has no error and its text lacks "cancelled":true.
                if(r.Text.Contains("\"cancelled\":true") == false && string.IsNullOrEmpty(r.Error) == true)
                {
                    PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestLobbyAction("social.share", 1);
                }
            }
            ));
            return;
        }

        public delegate void PlayerLoggedInFacebookEventHandler();
        public delegate void OnDeepLinkChangedDelegate(Uri old, Uri newLink);
    }
}
