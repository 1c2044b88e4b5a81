/*
 * Runs the lobby screen. It wires the lobby buttons to game-client requests and popups, locks game
 * creation below a level threshold, and shows a daily-gift button when the server reports a reward
 * action. OnAwake decides the lock and sets up the button manager. OnStart measures the scroll
 * margin and asks the server about the daily gift; the server's reply then either claims the
 * reward at once or configures the button. Touch input slides the row of lobby buttons sideways,
 * and AddFriction then uses the drag state kept in fields across calls to coast the row or spring
 * it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GetSocialSdk.Core;
using TaldaRio.Extensions;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;
using XUPorterJSON;

namespace TaldaRio
{
	public class LobbyScene : BaseLobbyScene
	{
		/// <summary>
		/// Passed unchanged to PopupCreateGame.Init as its rounds flag.
		/// </summary>
		public bool GameHasRounds;
		/// <summary>
		/// Filtered through gameClient.InitGameModes; if that leaves nothing, the play-now and
		/// create-game popups fall back to a single mode allowing 2, 3 or 4 players.
		/// </summary>
		public PopupCreateGame.GameMode[] GameModes = new PopupCreateGame.GameMode[0];
		/// <summary>
		/// When false, the create button is never locked, whatever the player's level.
		/// </summary>
		public bool GameNeedsMinimumLevelToCreateGame = true;
		/// <summary>
		/// X of the first button's left edge at start; AddFriction insets both screen edges by it.
		/// </summary>
		float scrollMargin;
		LobbyButtonsManager lobbyButtons;
		bool lockCreateButton;
		/// <summary>
		/// Drag state shared between OnTouchBeganScroll and AddFriction across calls: the spring
		/// direction, the per-call velocity and the first button's last sampled position.
		/// </summary>
		DragDirection dragDir;
		Vector3 dragVel;
		Vector3 lastPos;
		/// <summary>
		/// Set only when a drag begins and cleared on pause; AddFriction does nothing while it is
		/// false.
		/// </summary>
		bool processFriction;
		Button dailyGiftButton;
		tk2dTextMesh iafSlotsNum;
		tk2dTextMesh iafScratchNum;
		/// <summary>
		/// Time.time of the last detected interaction, read by CheckForIdleAd.
		/// </summary>
		float last_interaction;

		protected override void RegisterServerCommands ()
		{
			base.RegisterServerCommands ();
			SubscribeToServerExtension ("lobby.haveRewardAction", OnReceivedHaveRewardAction);
			SubscribeToServerExtension ("lobby.onRewardAction", OnRewardAction);
		}

		protected override void OnAwake ()
		{
			base.OnAwake ();
			// Needs at least two level ranges. With LevelRanges {1, 5}, a level-3 player is
			// locked, but a level-5 player is not, because 5 > 5 is false.
			lockCreateButton = gameClient.LevelRanges.Length > 1 && gameClient.LevelRanges [1] > gameClient.Player.UserVariables.Level && GameNeedsMinimumLevelToCreateGame;
			lobbyButtons = GetChildTransform ("LobbyButtons").GetComponent<LobbyButtonsManager> ();
			lobbyButtons.Init (lockCreateButton);
			dailyGiftButton = GetChildButton ("DailyGiftButton");
			// Stays hidden until a daily-gift reply arrives from the server.
			dailyGiftButton.SetActive (false);
		}

		protected override void OnApplicationPause (bool pauseStatus)
		{
			base.OnApplicationPause (pauseStatus);
			// Stops coasting on pause; it resumes only once a new drag begins.
			processFriction = false;
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			CacheCreateGameConfigItems ();
			SetInfoForUser ();
			// The first button's local x minus half its rendered width, which is its left edge.
			scrollMargin = lobbyButtons.FirstButton.transform.localPosition.x - lobbyButtons.FirstButton.renderer.bounds.size.x / 2f;

			// if an action is present, the server answers and the daily gift button is shown
			gameClient.RequestHaveRewardAction ("social.dailyGift", 0);
		}

		/// <summary>
		/// Chooses the gift popup's reward type in this order: a non-Facebook login gives FBLogin;
		/// a failed scope check gives Permissions; fewer than 3 stored invites gives InviteFriends;
		/// no stored video key gives Video; otherwise it gives Share. For Facebook users the touch
		/// handler is assigned inside the CheckScope callback, while the button is activated
		/// straight away.
		/// </summary>
		void CheckForDailyGift (ISFSArray benefits)
		{
			if (dailyGiftButton) {
				if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook) {
					PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController.CheckScope ("email,user_birthday,publish_actions,user_friends", (bool res) => {
						if (res) {
							// A missing key reads as 0, so it counts as no invites.
							if (PlayerPrefs.GetInt ("dailyGift.invite") >= 3) {
								if (PlayerPrefs.HasKey ("dailyGift.video")) {
									dailyGiftButton.OnTouched = (_) => OpenPopup<PopupDailyGift> ((p) => {
										p.Init (benefits, DailyGiftWidget.RewardType.Share);
									});
								} else {
									dailyGiftButton.OnTouched = (_) => OpenPopup<PopupDailyGift> ((p) => {
										p.Init (benefits, DailyGiftWidget.RewardType.Video);
									});
								}
							} else {
								dailyGiftButton.OnTouched = (_) => OpenPopup<PopupDailyGift> ((p) => {
									p.Init (benefits, DailyGiftWidget.RewardType.InviteFriends);
								});
							}
						} else {
							dailyGiftButton.OnTouched = (_) => OpenPopup<PopupDailyGift> ((p) => {
								p.Init (benefits, DailyGiftWidget.RewardType.Permissions);
							});
						}
					});
				} else {
					dailyGiftButton.OnTouched = (_) => OpenPopup<PopupDailyGift> ((p) => {
						p.Init (benefits, DailyGiftWidget.RewardType.FBLogin);
					});
				}
				dailyGiftButton.SetActive (true);
			}
		}

		/// <summary>
		/// Reply to the RequestHaveRewardAction sent from OnStart.
		/// </summary>
		void OnReceivedHaveRewardAction (ISFSObject obj)
		{
			// Replies for other actions (the free coins' share) are not the daily gift's.
			if (!"social.dailyGift".Equals (obj.GetUtfString ("d"))) {
				return;
			}
			ISFSArray benefits = obj.GetSFSArray ("benefits");
			// Defaults to false, in which case nothing is shown.
			bool giveUnique = obj.GetBool ("giveUniqueBenefit", false);
			if (giveUnique && benefits != null) {
				int dgFb = PlayerPrefs.GetInt ("dailyGift.facebook");
				// A positive stored value is sent as the argument of lobby action 10. Storing -1
				// afterwards keeps it from being sent again. A missing key (0) or -1 shows the
				// button instead.
				if (dgFb > 0 && dgFb != -1) {
					// if a facebook objects is completed, automatically give the reward
					gameClient.RequestLobbyAction ("social.dailyGift", 10, dgFb);
					PlayerPrefs.SetInt ("dailyGift.facebook", -1);
				} else {
					CheckForDailyGift (benefits);
					dailyGiftButton.SetActive (true);
				}
			}
		}

		void OnRewardAction (ISFSObject obj)
		{
			// Dumps the whole reply at error level.
			Debug.LogError (obj.GetDump ());
			string serviceId = obj.GetUtfString ("d");
			if (serviceId.Equals ("social.dailyGift")) {
				dailyGiftButton.gameObject.SetActive (false);
			}
		}

		protected override void InitLobbyButtons ()
		{
			base.InitLobbyButtons ();

			GetWidget<ButtonScrollBar> ("ButtonMoreCoins").OnTouched = (_) => {
				gameClient.RequestCurrencyPacks (0);
			};

			ButtonScrollBar createButton = GetWidget<ButtonScrollBar> ("ButtonCreateGame");
			// A locked button is disabled and its label shows the required level, LevelRanges[1];
			// no touch handler is attached.
			if (lockCreateButton) {
				createButton.Disable ();
				createButton.GetWidget<tk2dTextMesh> ("LabelLock3").text = "" + gameClient.LevelRanges [1];
			} else {
				createButton.GetChildSprite ("LockLayer").SetActive (false);
				createButton.OnTouched = (_) => {
					gameClient.RequestCreateGame ();
				};
			}

			GetWidget<ButtonScrollBar> ("ButtonPlayNow").OnTouched = (_) => {
				// A remembered mode string skips the popup and is sent straight to RequestPlayNow.
				// Without either localized rooms or game modes, play-now is requested with an
				// empty string.
				if (gameClient.FeaturesLocalizedRooms () || gameClient.FeaturesGameModes ()) {
					if (PlayerPrefs.HasKey ("lobby.playnow.remember")) {
						gameClient.RequestPlayNow (PlayerPrefs.GetString ("lobby.playnow.remember"));
					} else {
						PopupCreateGame.GameMode [] finalGameModes = gameClient.InitGameModes (GameModes);
						if (finalGameModes.Length == 0) {
							finalGameModes = new PopupCreateGame.GameMode[] { new PopupCreateGame.GameMode { AllowedNumPlayers = new int[] {
										2,
										3,
										4
									} } };
						}
						OpenPopup<PopupPlayNow> ((p) => {
							p.Init (finalGameModes);
						});
					}
				} else {
					gameClient.RequestPlayNow (string.Empty);
				}
			};

			GetWidget<ButtonScrollBar> ("ButtonCommunity").NullChain ((b) => {
				b.OnTouched = (_) => {
					OpenPopupCommunity ();
				};
				return b;
			});

			GetWidget<ButtonScrollBar> ("ButtonRanking").OnTouched = (_) => {
				gameClient.RequestRanking ();
			};

			GetWidget<ButtonScrollBar> ("ButtonChallenge").OnTouched = (_) => {
				// The friends ranking opens only for a returning Facebook user with at least one
				// friend. Otherwise smart invites open if GetSocial is ready, and the plain invite
				// popup if not.
				if (gameClient.Player.Friends.Count > 0 && !gameClient.IsNewPlayer && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook) {
					OpenPopup<PopupRanking> ((p) => {
						p.Init (false, gameClient.Player.Friends);
					});
				} else if (GetSocialExt.IsGetSocialReady) {
					OpenPopup<PopupSmartInvites> ((p) => {
						p.Init ();
					});
				} else {
					OpenPopup<PopupInviteFriends> ((p) => {
						p.Init (null, null, null, null);
					});
				}
			};

			GetWidget<ButtonScrollBar> ("ButtonVideo").OnTouched = (_) => {
				// On failure, shows a neutral error popup saying no videos are available.
				PersistentSingleton<AdController, ShowInHierarchy>.Instance.PlayAd ("reward", true, (bool ok) => {
					if (!ok) {
						OpenPopup<PopupError> ((p) => {
							p.SetText (PersistentSingleton<Locales, HideInHierarchy>.GetInstance ().Get ("PopupError.NoVideosAvailable"));
							p.SetFeedback (PopupError.FeedbackType.Neutral);
						});
					}
				});
			};

			// Both in-app-fuel buttons start hidden here.
			GetWidget<ButtonScrollBar> ("ButtonIAFSlots").gameObject.SetActive (false);
			GetWidget<ButtonScrollBar> ("ButtonIAFScratch").gameObject.SetActive (false);

			ButtonScrollBar btnMoreGames = GetWidget<ButtonScrollBar> ("ButtonMoreGames");
			// Unity's object bool check; the handler is attached only when the widget exists.
			if (btnMoreGames) {
				btnMoreGames.OnTouched = (_) => {
					Dictionary<string, string> parameters = new Dictionary<string, string> ();
					parameters.Add ("environment", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Platform);
					string url = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost + "/home/game/otherGames";
					PersistentSingleton<HTTPClient, HideInHierarchy>.GetInstance ().Get (url, parameters, (text) => {
						// The response body is parsed as a JSON array and handed to the more-games
						// popup; errors only log the URL.
						ArrayList games = MiniJsonExtensions.arrayListFromJson (text);
						OpenPopup<PopupMoreGames> ((p) => {
							p.Init (games);
						});
					}, (error) => {
						Debug.LogError ("Error requesting other games. Url: " + url);
					}, 30f, null);
				};
			}
		}

		protected void OpenPopupCommunity ()
		{
			GetSocial.Instance.CreateActivitiesView ("all", "all").SetTitle (PersistentSingleton<Locales, HideInHierarchy>.GetInstance ().Get ("LobbyScene.Community")).Show ();
		}

		public virtual void OpenPopupCreateGame ()
		{
			OpenPopup<PopupCreateGame> (CreateGameInit);
		}

		/// <summary>
		/// Uses the same mode filtering and 2–4 player fallback as the play-now button.
		/// </summary>
		protected virtual void CreateGameInit (PopupCreateGame popupCreateGame)
		{
			PopupCreateGame.GameMode [] finalGameModes = gameClient.InitGameModes (GameModes);
			if (finalGameModes.Length == 0) {
				finalGameModes = new PopupCreateGame.GameMode[] { new PopupCreateGame.GameMode { AllowedNumPlayers = new int[] {
							2,
							3,
							4
						} } };
			}
			popupCreateGame.Init (GameHasRounds, gameClient.MinCoinsGame, finalGameModes);
		}

		protected override void OnReceivedLobbyUserVariables (ServerCommand command)
		{
			base.OnReceivedLobbyUserVariables (command);
			// Refreshes the user info after the base handles the new variables.
			SetInfoForUser ();
		}

		void CacheCreateGameConfigItems ()
		{
			gameClient.Map ((c) => {
				c.RequestPrivateGameItem ();
				c.RequestPairsGameItem ();
				c.RequestFastGameItem ();
			});
		}

		void SetInfoForUser ()
		{

		}

		void DownloadPlayerProfilePicture ()
		{
			// Places the picture at 0.56 scale, offset by 5% and 5.5% of the avatar's width and
			// height, one sorting step behind the avatar.
			Avatar avatar = GetAvatar ("PlayerAvatar");

			float x, y;
			x = avatar.renderer.bounds.size.x;
			y = avatar.renderer.bounds.size.y;

			avatar.InitImage (gameClient.GetPlayerTalsavikId (), 0.56f, 0.56f, 0f, new Vector3 (x * 0.05f, y * 0.055f, 0f), "UI", avatar.renderer.sortingOrder - 1, null);
		}

		protected override void OnUpdate ()
		{
			base.OnUpdate ();
		}

		/// <summary>
		/// Also allows a drag when the touch falls within the first button's vertical extent. For a
		/// button centred at y=0 and 2 units tall, touches with y from -1 to 1 qualify.
		/// </summary>
		protected override bool CanDrag (Vector2 touchPos)
		{
			bool canDrag = base.CanDrag (touchPos);
			if (canDrag) {
				return true;
			}
			tk2dSprite first = lobbyButtons.FirstButton;
			return touchPos.y >= first.transform.position.y - (first.renderer.bounds.size.y / 2f) && touchPos.y <= first.transform.position.y + (first.renderer.bounds.size.y / 2f);
		}

		protected override void OnTouchMovedScroll (Vector2 touchPos)
		{
			tk2dSprite first = lobbyButtons.FirstButton;

			// Horizontal movement since the previous touch, applied as a shift in world x.
			float velX = (touchPos.x - lastTouchPosition.x) / 1f;


			tk2dSprite last = lobbyButtons.Buttons [lobbyButtons.Buttons.Count - 1];
			// Rejects the whole move if the first button would pass right of x=0 or the last left
			// of x=0. For example, a first button at -0.5 moved by 1 would sit at 0.5, so the move
			// is ignored.
			if (first.transform.position.x + velX > 0 || last.transform.position.x + velX < 0) {
				return;
			}

			// Every button moves by the same amount, so the row keeps its spacing.
			foreach (var item in lobbyButtons.Buttons) {
				Vector3 pos = item.transform.position;
				pos.x += velX;
				item.transform.position = pos;
			}
			base.OnTouchMovedScroll (touchPos);
		}

		protected override void PostProcessInput ()
		{
			base.PostProcessInput ();
			AddFriction ();
		}

		protected override void OnTouchBeganScroll (Vector2 touchPos)
		{
			base.OnTouchBeganScroll (touchPos);
			if (playerIsDragging) {
				// Friction is armed only by a drag, so taps that never drag leave the row still.
				processFriction = true;
			}
		}

		void AddFriction ()
		{
			if (lobbyButtons.Buttons.Count > 0 && processFriction) {
				tk2dSprite first = lobbyButtons.FirstButton;
				tk2dSprite last = lobbyButtons.LastButton;

				Vector3 firstPos = first.transform.position;
				Vector3 lastButtonPos = last.transform.position;

				GameObject cam = GameObject.Find ("GameCamera");
				float buttonWidth = first.renderer.bounds.size.x;
				tk2dCamera tk2dCam = cam.GetComponent<tk2dCamera> ();
				// The visible edges come from the camera's screen width, each inset by
				// scrollMargin.
				float leftScreenEdge = scrollMargin - tk2dCam.ScreenExtents.width / 2f;
				float rightScreenEdge = tk2dCam.ScreenExtents.width / 2f - scrollMargin;
				float firstButtonLeftEdge = firstPos.x - buttonWidth / 2f;
				float lastButtonRightEdge = lastButtonPos.x + buttonWidth / 2f;

				// After release, a gap at the left edge switches to Left and a gap at the right to
				// Right, resetting velocity once on each switch.
				if (!playerIsDragging) {
					//change frictionDirection if necessary
					if (firstButtonLeftEdge > leftScreenEdge && dragDir != DragDirection.Left) {
						dragVel = Vector3.zero;
						dragDir = DragDirection.Left;
					} else if (lastButtonRightEdge < rightScreenEdge && dragDir != DragDirection.Right) {
						dragVel = Vector3.zero;
						dragDir = DragDirection.Right;
					}

					//add friction.
					if (dragDir == DragDirection.Left) {
						if (dragVel.x <= 0) {
							// Each call moves the row a 36th of the remaining gap, so it slows as
							// it closes. With leftScreenEdge -5 and the button's edge at -3.2, the
							// velocity is -1.8/36 = -0.05.
							float distance = leftScreenEdge - firstButtonLeftEdge;
							float vel = distance / 36f;
							dragVel.x = vel;
						}
					} else if (dragDir == DragDirection.Right) {
						if (dragVel.x >= 0) {
							float distance = rightScreenEdge - lastButtonRightEdge;
							float vel = distance / 36f;
							dragVel.x = vel;
						}
					} else if (dragDir == DragDirection.Still) {
						// With no gap, the coasting velocity decays by 4% per call.
						dragVel *= 0.96f;
					}

					foreach (var item in lobbyButtons.Buttons) {
						Vector3 pos2 = item.transform.position;
						pos2.x += dragVel.x;
						item.transform.position = pos2;
					}
				} else {
					// While dragging at or past an edge, the velocity is sampled as half the first
					// button's movement since the last sample. It becomes the coasting speed after
					// release.
					if (firstButtonLeftEdge <= leftScreenEdge || lastButtonRightEdge >= rightScreenEdge) {
						dragDir = DragDirection.Still;
					}
					if (dragDir == DragDirection.Still) {
						dragVel.x = (firstPos.x - lastPos.x) / 2f;
						lastPos = firstPos;
					}
				}
			}
		}

		void UpdateInAppFuelButttons ()
		{
			// Nothing happens unless the in-app-fuel plugin is active.
			if (!InAppFuel.PluginActive) {
				return;
			}

			// lazy initialization (needed due to the prefab availability)
			if (!iafSlotsNum) {
				iafSlotsNum = GetChildLabel ("ButtonIAFSlots/InfoDot/InfoNum");
			}
			if (!iafScratchNum) {
				iafScratchNum = GetChildLabel ("ButtonIAFScratch/InfoDot/InfoNum");
			}

			// Each label shows the number of available games of its type; a missing label is
			// looked up again on the next call.
			if (iafSlotsNum) {
				iafSlotsNum.text = InAppFuel.GetGameAvailables (InAppFuel.GameType.Slots).ToString ();
			}

			if (iafScratchNum) {
				iafScratchNum.text = InAppFuel.GetGameAvailables (InAppFuel.GameType.Scratch).ToString ();
			}
		}

		bool IsSocialBarOpened ()
		{
			// True when GetSocial is disabled, which makes CheckForIdleAd treat every call as an
			// interaction.
			return !GetSocialExt.IsGetSocialEnabled || (GetSocialExt.IsGetSocialReady && GetSocial.Instance.IsViewOpened);
		}

		void CheckForIdleAd ()
		{
			// Any touch, held mouse button, playing ad or open social view counts as interaction
			// and restarts the idle clock.
			if (Input.touchCount > 0 ||
				Input.GetMouseButton (0) ||
				PersistentSingleton<AdController, ShowInHierarchy>.Instance.ShowingAd () ||
				IsSocialBarOpened ()) {
				last_interaction = Time.time;
			}
			// Plays the idle ad once the elapsed time exceeds the global idle_ad_timer (default
			// 0), then restarts the clock so the next one needs another full period.
			if (Time.time - last_interaction > GameController.GetGlobalInt ("idle_ad_timer", 0)) {
				PersistentSingleton<AdController, ShowInHierarchy>.Instance.PlayAd ("idle", false, (bool ok) => {
				});
				last_interaction = Time.time;
			}
		}

		/// <summary>
		/// Still means free coasting with decay; Left and Right name the direction the spring moves
		/// the row.
		/// </summary>
		enum DragDirection
		{
			Still,
			Left,
			Right
		}
	}
}
