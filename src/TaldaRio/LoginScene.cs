/*
 * Login scene that decides on start whether to show login options or move straight on. When the
 * connection isn't ready, it hides the buttons and fetches global properties. It then wires and
 * lays out the buttons and checks Facebook, TalsaVik and Google+ in turn, retrying the first one
 * that reports ready. When the connection is already ready, it goes to the lobby or the game,
 * depending on the last joined room. Both trips run as coroutines on the GameController: each
 * shows a loading popup and waits for global services before it changes scene.
 * globalPropertiesLoaded controls the Google+ option, so Google+ stays off when the properties
 * request fails.
 */
namespace TaldaRio
{
    public class LoginScene : Scene
    {
        /// <summary>
        /// These defaults are all overwritten in OnStart from ProjectSettings; GoToLobby and
        /// GoToGame fall back to fixed names when the chosen name is null or empty.
        /// </summary>
        public string LobbySceneName = "LobbyScene";

        public string GameSceneName = "GameScene";

        public string TabletGameSceneName = "GameScene";

        public string AspectRatio4x3GameSceneName = "GameScene";

        private PopupLoading popupLoading;

        /// <summary>
        /// Set only in the success callback of the global-properties request; while it is false,
        /// hasGPlus is false whatever the server flag says.
        /// </summary>
        private bool globalPropertiesLoaded;

        /// <summary>
        /// Both objects are looked up by child name in OnStart, and SetLoading shows exactly one of
        /// them at a time.
        /// </summary>
        private UnityEngine.GameObject labelLoading;

        private UnityEngine.GameObject loginButtons;

        private bool hasGPlus
        {
            get
            {
                // Reads the server flag "gplus_login_enabled", with true as its default, but only
                // once the properties have loaded, so a failed request hides Google+.
                return this.globalPropertiesLoaded && GameController.GetGlobalFlag("gplus_login_enabled", true, null, null);
            }
        }

        private bool hasGuest
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Identifies this scene as the login scene to code that branches on scene type.
        /// </summary>
        public override Scene.SceneType GetSceneType()
        {
            return Scene.SceneType.Login;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The child lookups must come before SetLoading below, which dereferences both
            // objects.
            this.labelLoading = base.GetChildGameObject("LabelLoading");
            this.loginButtons = base.GetChildGameObject("LoginButtons");
            base.gameClient.ClearPlayerCache();
            // Copies all four scene names from the project settings, replacing whatever was set on
            // the component; empty values are handled later by the travel coroutines.
            TaldaRio.ProjectSettings instance = TaldaRio.ProjectSettings.GetInstance();
            this.LobbySceneName = instance.SceneSettings.LobbySceneName;
            this.GameSceneName = instance.SceneSettings.GameSceneName;
            this.TabletGameSceneName = instance.SceneSettings.TabletGameSceneName;
            this.AspectRatio4x3GameSceneName = instance.SceneSettings.AspectRatio4x3GameSceneName;
            // Starts in the loading state, with the label visible and the buttons hidden, until
            // the properties handler or a connection-job change switches it.
            this.SetLoading(true);
            // Not connected yet, so global properties are fetched. On success the flag is set
            // before the shared handler runs; on failure the handler runs with Google+ left off.
            // The buttons appear either way.
            if (!TaldaRio.PersistentSingleton<TaldaRio.GameController, TaldaRio.ShowInHierarchyNoSpawn>.Instance.Connection.IsConnectionReady())
            {
                TaldaRio.PersistentSingleton<TaldaRio.GameController, TaldaRio.ShowInHierarchyNoSpawn>.Instance.Connection.TryRequestGlobalProperties(() => {
                                                                                                                                                                        this.globalPropertiesLoaded = true;
                                                                                                                                                                        this.OnGlobalPropertiesRequestFinished();
                                                                                                                                                                    }, () => this.OnGlobalPropertiesRequestFinished());
            }
            else if (!TaldaRio.PersistentSingleton<TaldaRio.GameController, TaldaRio.ShowInHierarchyNoSpawn>.Instance.Client.GetLastJoinedRoom().IsGame)
            {
                // Already connected: a last joined room that isn't a game sends the player back to
                // the lobby.
                this.OnLobbyJoin();
            }
            else
            {
                // The last joined room was a game, so the player goes straight back into a game
                // scene.
                this.OnRoomJoin();
            }
        }

        public override void OnConnectionJobChanged()
        {
            // Hides the buttons while the connection has a running job and shows them again once
            // none runs; this replaces whatever state OnStart or the properties handler set.
            this.SetLoading(TaldaRio.PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.HasRunningJob());
        }

        protected override void OnLobbyJoin()
        {
            base.OnLobbyJoin();
            // The coroutine runs on the GameController instance instead of this scene object, so
            // Unity ties its lifetime to that instance; the base handler runs first.
            TaldaRio.PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().StartCoroutine(this.GoToLobby());
        }

        protected override void OnRoomJoin()
        {
            base.OnRoomJoin();
            // Same pattern as OnLobbyJoin, but the coroutine chooses a game scene for the device.
            TaldaRio.PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().StartCoroutine(this.GoToGame());
        }

        private bool CheckGetSocialState()
        {
            // True when GetSocial is disabled, or when it is enabled and its setup is complete;
            // both travel coroutines wait on this.
            return (!TaldaRio.Extensions.GetSocialExt.IsGetSocialEnabled || TaldaRio.Extensions.GetSocialExt.IsGetSocialSetupComplete);
        }

        private void OnGlobalPropertiesRequestFinished()
        {
            // The buttons are shown, wired and positioned before any status check, so the player
            // can still choose one if every check reports not ready.
            this.SetLoading(false);
            this.InitLoginButtons();
            TaldaRio.TalsavikConnection conn = TaldaRio.PersistentSingleton<TaldaRio.GameController, TaldaRio.ShowInHierarchyNoSpawn>.Instance.Connection;
            // Checks run only when CheckForFrontendError returns false. The order is Facebook,
            // then TalsaVik, then Google+ if enabled; each Status callback retries the type that
            // is ready and stops, or else asks about the next. For example, Facebook not ready and
            // TalsaVik ready gives a TalsaVik retry, and Google+ is never asked.
            if (!this.CheckForFrontendError())
            {
                conn.Status(TaldaRio.TalsavikConnection.LoginType.Facebook, (bool fbReady) => {
                                                                                     if (fbReady)
                                                                                     {
                                                                                         conn.Retry(TaldaRio.TalsavikConnection.LoginType.Facebook);
                                                                                         return;
                                                                                     }
                                                                                     conn.Status(TaldaRio.TalsavikConnection.LoginType.TalsaVik, (bool psReady) => {
                                                                                                                                                           if (psReady)
                                                                                                                                                           {
                                                                                                                                                               conn.Retry(TaldaRio.TalsavikConnection.LoginType.TalsaVik);
                                                                                                                                                               return;
                                                                                                                                                           }
                                                                                                                                                           // Google+ is asked last and only when hasGPlus is
                                                                                                                                                           // true; if it isn't ready either, nothing is retried
                                                                                                                                                           // and the choice is left to the buttons.
                                                                                                                                                           if (this.hasGPlus)
                                                                                                                                                           {
                                                                                                                                                               conn.Status(TaldaRio.TalsavikConnection.LoginType.GooglePlus, (bool gpReady) => {
                                                                                                                                                                                                                                      if (gpReady)
                                                                                                                                                                                                                                      {
                                                                                                                                                                                                                                          conn.Retry(TaldaRio.TalsavikConnection.LoginType.GooglePlus);
                                                                                                                                                                                                                                      }
                                                                                                                                                                                                                                  });
                                                                                                                                                           }
                                                                                                                                                       });
                                                                                 });
            }
        }

        private void InitLoginButtons()
        {
            TaldaRio.Button buttonFbLogin = base.GetButton("ButtonFbLogin");
            // Each direct-login button retries the connection with its own login type, and the
            // handler fetches the GameController connection at touch time.
            buttonFbLogin.OnTouched = (TaldaRio.Button x) => TaldaRio.PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.Retry(TaldaRio.TalsavikConnection.LoginType.Facebook);
            TaldaRio.Button button = base.GetButton("ButtonGPlusLogin");
            button.OnTouched = (TaldaRio.Button _) => TaldaRio.PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.Retry(TaldaRio.TalsavikConnection.LoginType.GooglePlus);
            TaldaRio.Button button2 = base.GetButton("ButtonSignUp");
            // Sign-up just opens its popup; no connection call is made here.
            button2.OnTouched = (TaldaRio.Button _) => base.OpenPopup<PopupSignUp>(null, null, null);
            TaldaRio.Button button3 = base.GetButton("ButtonLogin");
            // Each time PopupLogin opens, its ButtonFacebook gets the main Facebook button's
            // handler as it is at that moment, so both start the same Facebook retry.
            button3.OnTouched = (TaldaRio.Button _) => this.OpenPopup<PopupLogin>(new System.Action<PopupLogin>((PopupLogin y) => y.GetButton("ButtonFacebook").OnTouched = buttonFbLogin.OnTouched), null, null);
            // On 3:4 screens the button group shrinks to 80% of its current scale, so 1 becomes
            // 0.8; the factor is applied to the current value, so a second call would give 0.64.
            if (this.AspectRatio == ScreenAspectRatio.Ratio3X4)
            {
                this.loginButtons.transform.localScale = this.loginButtons.transform.localScale * 0.8f;
            }
            this.PositionLoginButtons();
        }

        private void PositionLoginButtons()
        {
            // Google+ and guest can't share one layout; when both are on, the error is logged and
            // the Google+ layout below wins.
            if (this.hasGPlus && this.hasGuest)
            {
                UnityEngine.Debug.LogError(string.Format("Invalid login button setup: hasGPlus:{0}, hasGuest:{1}", this.hasGPlus, this.hasGuest));
            }
            // The virtual-position children are anchors only: their local positions are copied
            // onto the button groups below.
            UnityEngine.Transform childTransform = base.GetChildTransform("FarLeftVirtualPosition");
            UnityEngine.Transform transform = base.GetChildTransform("CenterVirtualPosition");
            UnityEngine.Transform childTransform2 = base.GetChildTransform("FarRightVirtualPosition");
            UnityEngine.Transform transform2 = base.GetChildTransform("LeftVirtualPosition");
            UnityEngine.Transform childTransform3 = base.GetChildTransform("RightVirtualPosition");
            UnityEngine.Transform childTransform4 = base.GetChildTransform("FbGroup");
            UnityEngine.Transform transform3 = base.GetChildTransform("GPlusGroup");
            UnityEngine.Transform childTransform5 = base.GetChildTransform("EmailGroup");
            UnityEngine.Transform childTransform6 = base.GetChildTransform("GuestGroup");
            // Groups for disabled options are deactivated rather than moved.
            TaldaRio.Extensions.ComponentExt.SetActive(transform3, this.hasGPlus);
            TaldaRio.Extensions.ComponentExt.SetActive(childTransform6, this.hasGuest);
            // There are three layouts. With Google+, Facebook, Google+ and email go to far left,
            // center and far right. With neither option, Facebook and email go left and right.
            // With guest, Facebook and email go to the far ends and GuestGroup stays where it is.
            if (this.hasGPlus)
            {
                childTransform4.transform.localPosition = childTransform.transform.localPosition;
                transform3.transform.localPosition = transform.transform.localPosition;
                childTransform5.transform.localPosition = childTransform2.transform.localPosition;
            }
            else if (!this.hasGuest)
            {
                childTransform4.transform.localPosition = transform2.transform.localPosition;
                childTransform5.transform.localPosition = childTransform3.transform.localPosition;
            }
            else
            {
                childTransform4.transform.localPosition = childTransform.transform.localPosition;
                childTransform5.transform.localPosition = childTransform2.transform.localPosition;
                // The guest button gets its handler only in the guest layout.
                TaldaRio.Button childButton = base.GetChildButton("ButtonGuestLogin");
                childButton.OnTouched = (TaldaRio.Button _) => {
                                            // A stored guest email means this device already
                                            // registered a guest account, so it logs in instead of
                                            // registering again.
                                            bool locked = UnityEngine.PlayerPrefs.HasKey("guest.email");
                                            // The loading popup is opened under the tag
                                            // "PopupLoginLoading", so each failure callback can
                                            // close that same popup; on success it stays open
                                            // while the connection retries.
                                            this.OpenPopupUnique<PopupLoading>(delegate(PopupLoading popup)
                                                                               {
                                                                               popup.SetText(TaldaRio.PersistentSingleton<TaldaRio.Locales, TaldaRio.HideInHierarchy>.GetInstance().Get("PopupLoading.connecting", new object[0]), string.Empty);
                                                                           }
                                            , null, "PopupLoginLoading");
                                            if (locked)
                                            {
                                                // Logs in with the stored email and password;
                                                // success retries the TalsaVik connection, and
                                                // failure closes the popup so the player can try
                                                // again.
                                                TaldaRio.TalsavikAuthentication.Login(UnityEngine.PlayerPrefs.GetString("guest.email"), UnityEngine.PlayerPrefs.GetString("guest.pass"), delegate(TaldaRio.TalsavikCredentials credentials)
                                                                                                                                                                                          {
                                                    UnityEngine.Debug.Log("Login ok");
                                                    TaldaRio.PersistentSingleton<TaldaRio.GameController, TaldaRio.ShowInHierarchyNoSpawn>.Instance.Connection.Retry(TaldaRio.TalsavikConnection.LoginType.TalsaVik);
                                                }
                                                , delegate(TaldaRio.TalsavikCredentials.Error error)
                                                                                                                                                                                            {
                                                    UnityEngine.Debug.LogWarning("Login error: " + TalsavikCredentialsErrorExt.DebugText(error));
                                                    this.ClosePopup<PopupLoading>("PopupLoginLoading");
                                                });
                                            }
                                            else
                                            {
                                                 // The guest name uses the last four digits of the
                                                 // current millisecond timestamp; for example
                                                 // 1234567890123 gives "0123", so the name is
                                                 // "guest0123".
                                                 string text = TaldaRio.Utils.GetCurrentUnixTimestampMillis().ToString();
                                                 text = text.Substring(text.Length - 4);
                                                 string email = "guest." + text + "@yopmail.com";
                                                 string displayName = "guest" + text;
                                                 string pass = "guest01";
                                                 // The credentials are saved only after registration
                                                 // succeeds, so a failed attempt leaves no stored
                                                 // email and the next touch registers again.
                                                 TaldaRio.TalsavikAuthentication.Register(email, displayName, pass, "MALE", delegate(TaldaRio.TalsavikCredentials credentials)
                                                                                                                                                    {
                                                    UnityEngine.Debug.Log("Registration OK");
                                                    UnityEngine.PlayerPrefs.SetString("guest.email", email);
                                                    UnityEngine.PlayerPrefs.SetString("guest.pass", pass);
                                                    TaldaRio.PersistentSingleton<TaldaRio.GameController, TaldaRio.ShowInHierarchyNoSpawn>.Instance.Connection.Retry(TaldaRio.TalsavikConnection.LoginType.TalsaVik);
                                                }
                                                , delegate(TaldaRio.TalsavikCredentials.Error error)
                                                                                                                                                                                            {
                                                    UnityEngine.Debug.Log("Registration ERROR: " + TalsavikCredentialsErrorExt.DebugText(error));
                                                    this.ClosePopup<PopupLoading>("PopupLoginLoading");
                                                });
                                            }
                                        };
            }
        }

        private void SetLoading(bool loading)
        {
            // The loading label and the login buttons are always toggled opposite to each other.
            this.labelLoading.SetActive(loading);
            this.loginButtons.SetActive(!loading);
        }

        protected System.Collections.IEnumerator GoToLobby()
        {
            // The popup opens before the wait, so something is on screen while the loop below
            // polls.
            this.OpenPopupUnique<PopupLoading>(delegate(PopupLoading popup)
                                               {
                popup.SetText(TaldaRio.PersistentSingleton<TaldaRio.Locales, TaldaRio.HideInHierarchy>.GetInstance().Get("PopupLoading.connecting", new object[0]), string.Empty);
            }
            , null, "PopupLoginLoading");
            // Polls once per frame until the GameController reports globalSerivicesStarted and
            // CheckGetSocialState passes; the loop has no timeout.
            while (!PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().globalSerivicesStarted || !this.CheckGetSocialState())
            {
                yield return null;
            }
            // The push endpoint is created only after the wait, just before the scene changes.
            PriroVio.PSPluginController.Instance.PushController.CreateEndPoint(true);
            string lobbySceneName = "LobbyScene";
            // A null or empty LobbySceneName, for example from project settings, falls back to
            // "LobbyScene".
            if (!string.IsNullOrEmpty(this.LobbySceneName))
            {
                lobbySceneName = this.LobbySceneName;
            }
            this.TravelToScene(lobbySceneName);
            yield break;
        }

        protected System.Collections.IEnumerator GoToGame()
        {
            this.OpenPopupUnique<PopupLoading>(delegate(PopupLoading popup)
                                               {
                popup.SetText(TaldaRio.PersistentSingleton<TaldaRio.Locales, TaldaRio.HideInHierarchy>.GetInstance().Get("PopupLoading.connecting", new object[0]), string.Empty);
            }
            , null, "PopupLoginLoading");
            while (!PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().globalSerivicesStarted || !this.CheckGetSocialState())
            {
                yield return null;
            }
            PriroVio.PSPluginController.Instance.PushController.CreateEndPoint(true);
            string gameSceneName = "GameScene";
            // Square devices get the 4:3 scene, tablets the tablet scene and every other device
            // the standard scene; each falls back to "GameScene" when its configured name is null
            // or empty.
            if (!ScreenUtils.IsSquareDevice())
            {
                if (ScreenUtils.IsTabletDevice())
                {
                    if (!string.IsNullOrEmpty(this.TabletGameSceneName))
                    {
                        gameSceneName = this.TabletGameSceneName;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(this.GameSceneName))
                    {
                        gameSceneName = this.GameSceneName;
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(this.AspectRatio4x3GameSceneName))
                {
                    gameSceneName = this.AspectRatio4x3GameSceneName;
                }
            }
            // Travel happens only once the chosen name is settled; the loading popup opened above
            // is not closed here.
            this.TravelToScene(gameSceneName);
            yield break;
        }
    }
}
