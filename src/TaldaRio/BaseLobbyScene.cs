/*
 * Drives the lobby screen on top of the shared Scene base class. Start-up shows the daily bonus,
 * welcome and rate popups, sets the corner menu buttons, then waits for the fade to finish before
 * playing an entry ad and a throttled set of campaigns. Server events fill the player and game
 * counters, run the daily bonus countdown, and open invite, ranking and message popups. Each frame
 * it tracks idle time for an idle ad and passes single-touch drags to overridable scroll hooks.
 * Joining a room moves to a game scene chosen by screen shape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TaldaRio.Extensions;
using TaldaRio;

using UnityEngine;

using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

namespace TaldaRio
{
	/// <summary>
	/// Lobby scene that subclasses customise through the virtual hooks for buttons, labels, daily
	/// bonus, popups and touch scrolling.
	/// </summary>
	public class BaseLobbyScene : Scene
	{
		/// <summary>
		/// Game scene names for normal, tablet and square screens; OnRoomJoin uses "GameScene" for
		/// any of them left empty.
		/// </summary>
		public string GameSceneName = "GameScene";
		public string TabletGameSceneName = "GameScene";
		public string AspectRatio4x3GameSceneName = "GameScene";
		
		// labelNumPlayers, labelNumGames
		private tk2dTextMesh labelNumPlayersTitle, labelNumPlayers, labelNumGamesTitle, labelNumGames;
		
		/// <summary>
		/// Set only when a touch begins on an area CanDrag accepts, and cleared on touch end or app
		/// pause; TouchPhase.Moved is forwarded only while it is set.
		/// </summary>
		protected bool playerIsDragging = false;
		protected Vector2 lastTouchPosition = Vector2.zero;
		
		// Idle Ad
		private float lastInteraction = 0;
		
		//*******************************************************************************************************
		// Classic Stuff
		//*******************************************************************************************************

		public override SceneType GetSceneType()
		{
			return SceneType.Lobby;
		}

		protected override string GetChatWidgetName()
		{
			return "LobbyChat";
		}

		//*******************************************************************************************************
		// Monobehaviour
		//*******************************************************************************************************

		protected override void OnAwake()
		{
			base.OnAwake();

			// Starts the idle clock at scene load so the idle ad waits a full idle_ad_timer from
			// here.
			lastInteraction = Time.time;
			playerIsDragging = false;

			labelNumPlayersTitle	= GetChildWidget<tk2dTextMesh>("LabelNumPlayersTitle");
			labelNumPlayers			= GetChildWidget<tk2dTextMesh>("LabelNumPlayers");
			labelNumGamesTitle		= GetChildWidget<tk2dTextMesh>("LabelNumGamesTitle");
			labelNumGames			= GetChildWidget<tk2dTextMesh>("LabelNumGames");

			// Both value labels must exist before they are filled; the cached LastPLayers and
			// LastGames values show until the next lobby pong replaces them.
			if (labelNumPlayers != null && labelNumGames != null)
			{
				labelNumPlayers.text = gameClient.LastPLayers.ToString();
				labelNumGames.text = gameClient.LastGames.ToString();
			}
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Buttons are wired before anything else so they work while DelayedStart is still
			// waiting for the fade.
			InitLobbyButtons();

			StartCoroutine(DelayedStart());

			// Only sends the request; the button and popup are handled later in
			// OnReceivedDailyBonus when lobby.dailybonus arrives.
			OpenDailyBonus();
			
			OpenPopupWelcome();
			OpenPopupRateApp();
			
			// The left menu keeps only settings and booster; the right menu keeps invite friends,
			// social and inbox.
			if (LeftCornerMenu)
			{
				LeftCornerMenu.HasSettingsButton = true;
				LeftCornerMenu.HasInviteFriendsButton = false;
				LeftCornerMenu.HasGetSocialButton = false;
				LeftCornerMenu.HasInboxButton = false;
				LeftCornerMenu.HasChatButton = false;
				LeftCornerMenu.HasBoosterButton = true;
				LeftCornerMenu.HasTutorialButton = false;
				LeftCornerMenu.HasManualAbsentButton = false;
				LeftCornerMenu.HasExitGameButton = false;
				LeftCornerMenu.HasAutoMarkButton = false;
				LeftCornerMenu.HasSortingButton = false;
				LeftCornerMenu.HasReorderButton = false;
			}

			if (RightCornerMenu)
			{
				RightCornerMenu.HasSettingsButton = false;
				RightCornerMenu.HasInviteFriendsButton = true;
				RightCornerMenu.HasGetSocialButton = true;
				RightCornerMenu.HasInboxButton = true;
				RightCornerMenu.HasChatButton = false;
				RightCornerMenu.HasBoosterButton = false;
				RightCornerMenu.HasTutorialButton = false;
				RightCornerMenu.HasManualAbsentButton = false;
				RightCornerMenu.HasExitGameButton = false;
				RightCornerMenu.HasAutoMarkButton = false;
				RightCornerMenu.HasSortingButton = false;
				RightCornerMenu.HasReorderButton = false;
			}
		}

		protected override void OnApplicationPause(bool pauseStatus)
		{
			base.OnApplicationPause(pauseStatus);
	    
			// A touch in progress at pause time never sends its Ended phase, so the flag is
			// cleared here.
			playerIsDragging = false;
		}

		//*******************************************************************************************************
		// Net
		//*******************************************************************************************************

		public override bool OnBackButtonPressed()
		{
			// Sends the Android activity to the background with moveTaskToBack instead of closing
			// it, so the back button never leaves the lobby. It reports true to the caller.
			AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
			activity.Call<bool>("moveTaskToBack", true);
			
			return true;
		}
		
		//*******************************************************************************************************
		// Server
		//*******************************************************************************************************

		protected override void RegisterServerCommands()
		{
			base.RegisterServerCommands();

			SubscribeToServerEvent("lobby.dailybonus", OnReceivedDailyBonus);
			SubscribeToServerEvent("lobby.window", OnReceivedLobbyWindow);
			SubscribeToServerEvent("campaign.grantFastPromo", OnReceivedCampaignGrantFastPromo);
			SubscribeToServerEvent("room.invite", OnReceivedRoomInvite);
			SubscribeToServerEvent("ranking.ranking", OnReceivedRanking);

			SubscribeToServerExtension("store.itemsByEquipmentType", delegate(ISFSObject parms)
			{
			});
		}

		// Server

		private void OnReceivedLobbyWindow(ServerCommand command)
		{
			// The payload sits under "params": "t" is the message type and "x" is a string array.
			Sfs2X.Core.BaseEvent sfsEvent = command.SmartFoxEvent;

			SFSObject parms = (SFSObject)sfsEvent.Params["params"];
			string messageType = parms.GetString("t", String.Empty);
			string[] s = parms.GetStringArray("x");

			// Does nothing unless the type is non-empty and "x" has at least one entry.
			if (String.IsNullOrEmpty(messageType) || s == null || s.Length < 1)
			{
				return;
			}

			string message1 = s[0];
			// The second string is optional. It is only logged and never shown. For x = ["Hi"],
			// message2 is empty and the popup shows "Hi".
			string message2 = s.Length > 1 ? s[1] : String.Empty;

			Debug.Log(String.Format("Type {0} -  Msg {1} - Value {2}", messageType, message1, message2));

			OpenPopup<PopupSystem>(delegate(PopupSystem p)
			{
				p.Init(message1, PopupSystem.CustomType.SimpleMessage);
			});
		}
		
		protected virtual void OnReceivedDailyBonus(ServerCommand command)
		{
			DebugUtils.Log("DailyBonusReceived");
			
			Sfs2X.Core.BaseEvent sfsEvent = command.SmartFoxEvent;
			
			SFSObject parameters = (SFSObject)sfsEvent.Params["params"];
			long nextCollection = parameters.GetLong("ncc");
			long lastCollection = parameters.GetLong("lcc");
			
			// The wait until the next collection, in server milliseconds ("ncc"), minus the local
			// clock. It is negative once collection is due.
			TimeSpan t = TimeSpan.FromMilliseconds(nextCollection - TimeUtils.CurrentTimeMillis());
			
			Button button = GetChildButton("ButtonDailyBonus");
			
			if (button)
			{
				tk2dTextMesh timer = button.GetChildLabel("NextDailyBonusLabel");
	           	
				if (TimeUtils.CurrentTimeMillis() >= nextCollection)
				{
					button.Enable(true);
	                
					timer.text = PersistentSingleton<Locales, HideInHierarchy>.Instance.Get("PopupDailyBonus.buttoncollect");
					
					// The popup opens by itself only while gameClient.dailyBonusShowed is false.
					// The button can still open it.
					if (!gameClient.dailyBonusShowed)
					{
						OpenDailyBonusPopup(new DailyBonus(parameters));
					}
					
					// The time is checked again on touch because the handler captures
					// nextCollection and parameters from this reply.
					button.OnTouched = delegate(Button sender)
					{
						if (TimeUtils.CurrentTimeMillis() >= nextCollection)
						{
							OpenDailyBonusPopup(new DailyBonus(parameters));
						}
					};
				}
				else
				{
					button.Enable(false);
					
					button.OnTouched = delegate(Button sender)
					{
					};

	                // Shows the collect text when the wait has under a second left, so no
	                // countdown starts.
	                if (t.Hours + t.Minutes + t.Seconds <= 0)
	                {
	                    timer.text = PersistentSingleton<Locales, HideInHierarchy>.Instance.Get("PopupDailyBonus.buttoncollect");
	                }
	                else
	                {
	                    // Stops any earlier countdown before starting a new one, so two coroutines
	                    // never write the same label.
	                    StopCoroutine("DailyBonusCountdown");
	                    StartCoroutine(DailyBonusCountdown(timer, t));
	                }
				}
			}
		}
		
		protected virtual void OpenDailyBonusPopup(DailyBonus bonus)
		{
			OpenPopup<PopupDailyBonus>(delegate(PopupDailyBonus p) {
	            p.InitPopup(bonus);
	        });
	    }
		
		/// <summary>
		/// Counts down one second per tick. For a 1 h 30 min wait the label shows the "buttonnext"
		/// text followed by 1:30:0, then 1:29:59. Fields are not zero-padded.
		/// </summary>
		private IEnumerator DailyBonusCountdown(tk2dTextMesh label, TimeSpan time)
		{
			label.text = PersistentSingleton<Locales, HideInHierarchy>.Instance.Get("PopupDailyBonus.buttonnext") + " " + time.Hours + ":" + time.Minutes + ":" + time.Seconds;
			
			// The loop ends once hours, minutes and seconds add up to zero. It then sends the same
			// RequestDailyBonus call that OpenDailyBonus makes at start.
			while (time.Hours + time.Minutes + time.Seconds > 0)
			{
				yield return new WaitForSeconds(1);
				
				time = time.Subtract (TimeSpan.FromSeconds(1));
				
				label.text = PersistentSingleton<Locales, HideInHierarchy>.Instance.Get("PopupDailyBonus.buttonnext") + " " + time.Hours + ":" + time.Minutes + ":" + time.Seconds;
			}
			
			// call daily bonus again if waiting over
			gameClient.RequestDailyBonus();
		}
		
		private void OnReceivedRoomInvite(ServerCommand command)
		{
			Sfs2X.Core.BaseEvent sfsEvent = command.SmartFoxEvent;
			
			SFSObject parameters = (SFSObject)sfsEvent.Params["params"];
			
			string inviter = parameters.GetUtfString("inviter");
			// "coinsl" falls back to 0 when absent. The inviter, player count and coins fill the
			// localized challenge text.
			long coins = parameters.GetLong ("coinsl", 0);
			int players = parameters.GetInt("players");
			
			OpenPopup<PopupGeneric>(delegate(PopupGeneric p)
			{
				p.Init(	PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupGeneric.ChallengeReceiveTitle"),
					PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupGeneric.ChallengeReceiveDesc", inviter, players, coins),
					2);
				
				// Accept only sends the positive reply and leaves the popup open. Cancel and close
				// both decline, close it and show the discard notice.
				p.buttonAccept.OnTouched = delegate(Button sender)
				{
					gameClient.RequestInviteResponse(inviter, true);
				};
	            
				p.buttonCancel.OnTouched = delegate(Button sender)
				{
					gameClient.RequestInviteResponse(inviter, false);
					p.Close();
					
					OpenPopup<PopupError>(delegate(PopupError pp)
					{
						pp.SetText(PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupGeneric.ChallengeReceiveDiscard"));
						pp.SetFeedback(PopupError.FeedbackType.Error);
					});
				};
				
				p.buttonClose.OnTouched = delegate(Button sender)
				{
					gameClient.RequestInviteResponse(inviter, false);
					p.Close();
					OpenPopup<PopupError>(delegate(PopupError pp)
					{
						pp.SetText(PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupGeneric.ChallengeReceiveDiscard"));
						pp.SetFeedback(PopupError.FeedbackType.Error);
					});
				};
			});
		}
		
		private void OnReceivedRanking(ServerCommand command)
		{
			Sfs2X.Core.BaseEvent sfsEvent = command.SmartFoxEvent;
			
			SFSObject parameters = (SFSObject)sfsEvent.Params["params"];
			// "rt" holds one SFS array per player, in ranking order. Without it the popup is
			// replaced by an error message.
			ISFSArray params_ranking = parameters.GetSFSArray("rt");

			if (params_ranking == null)
			{
				ShowErrorMessage("Ranking is out of service", PopupError.FeedbackType.Error, false);
				return;
			}
			
			List<Friend> listPlayers = new List<Friend>(params_ranking.Size());
			
			for (int i = 0; i < params_ranking.Size(); i++)
			{
				ISFSArray array = params_ranking.GetSFSArray(i);
				
				try
				{
					// The rank is the row index plus one. A row that throws is logged and skipped
					// but still uses up its rank, so a bad second row leaves ranks 1, 3, 4.
					Friend friend = new Friend(array, i + 1);
					
					listPlayers.Add(friend);
				}
				catch (Exception)
				{
					Debug.Log(":FRIEND: bad ranking friend = " + array.GetDump());
				}
			}
			
			OpenPopup<PopupRanking>(delegate(PopupRanking p)
			{
				p.Init(true, listPlayers);
			});
		}

		/// <summary>
		/// Limited by the global "seconds_between_campaigns" (default 60), measured in whole
		/// seconds. With the last showing at 1000 and now at 1045, 45 &lt; 60 and nothing runs.
		/// </summary>
		protected virtual void ShowCampaigns()
		{
			// Show advertising
			int secondsBetweenCampaigns = GameController.GetGlobalInt("seconds_between_campaigns", 60);
			long nowSeconds =  TimeUtils.CurrentTimeMillis()/1000L;
			long lapseSeconds = nowSeconds - gameClient.lastCampaignShowSeconds;
			
			if (lapseSeconds >= secondsBetweenCampaigns)
			{
				StartCoroutine(ShowCampaigns(Campaign.ShowPosition.Center));
				StartCoroutine(ShowCampaigns(Campaign.ShowPosition.LeftTop));
				
				// The leave-game campaign runs once per pending flag, which is cleared before its
				// coroutine starts.
				if (gameClient.PendingShowLeaveGameCampaign)
				{
					gameClient.PendingShowLeaveGameCampaign = false;
					StartCoroutine(ShowCampaigns(Campaign.ShowPosition.RetentionGame));
				}
				
				// The throttle time is stamped only when campaigns actually start.
				gameClient.lastCampaignShowSeconds = TimeUtils.CurrentTimeMillis()/1000L;
			}
		}
		
		public override void OnReceivedLobbyPong (int games, int players, int gifts)
		{
			base.OnReceivedLobbyPong (games, players, gifts);
			
			// Refreshes the counters from each server pong, with the same null guard as OnAwake.
			if (labelNumPlayers != null && labelNumGames != null) {
				labelNumPlayers.text = players.ToString ();
				labelNumGames.text = games.ToString ();
			}
		}

		//*******************************************************************************************************
		// Lobby
		//*******************************************************************************************************
		
		protected IEnumerator DelayedStart()
		{
			// The object is looked up once. Unity's bool test turns false after it is destroyed,
			// so the loop waits out the fade. With no "Fade" object it continues at once.
			GameObject fadeObject = GameObject.Find("Fade");
			
			while (fadeObject)
			{
				yield return null;
			}
			
			// Labels are positioned after the fade so the title text has rendered bounds to
			// measure.
			InitLobbyLabels();
			
			// The entry ad depends on the scene left: "login" after login, "back" after a game,
			// none when coming from the lobby itself.
			switch ( PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.PreviousSceneType )
			{
				case Scene.SceneType.Login:
				    PersistentSingleton<AdController, ShowInHierarchy>.Instance.PlayAd ("login", false, delegate(bool ok) {
						// nothing
					});
					break;
				
				case Scene.SceneType.Game:
				    PersistentSingleton<AdController, ShowInHierarchy>.Instance.PlayAd ("back", false, delegate(bool ok) {
						// nothing
					});	
					break;
					
				case Scene.SceneType.Lobby:
					break;
			}
			
			ShowCampaigns();
			
			PostDelayedStart();
		}

		protected virtual void PostDelayedStart()
		{
			CheckForFrontendError();
		}

		protected virtual void InitLobbyButtons()
		{
			// Plays a rewarded ad; when none plays, a neutral popup says no videos are available.
			GetChildButton("ButtonReward").OnTouched = delegate(Button sender)
			{
				PersistentSingleton<AdController, ShowInHierarchy>.Instance.PlayAd("reward", true, delegate(bool ok) 	{
					if (!ok)
					{
						OpenPopup<PopupError>(delegate(PopupError p)
						{
							p.SetText(PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupError.NoVideosAvailable"));
							p.SetFeedback(PopupError.FeedbackType.Neutral);
						});
					}
				});
			};

			// All four counter widgets are shown or hidden together, depending on whether the
			// client lobby has environment info.
			if (labelNumGames != null && labelNumPlayers != null)
			{
				labelNumPlayersTitle.gameObject.SetActive(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.LobbyHasEnvInfo());
				labelNumPlayers.gameObject.SetActive(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.LobbyHasEnvInfo());
				labelNumGamesTitle.gameObject.SetActive(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.LobbyHasEnvInfo());
				labelNumGames.gameObject.SetActive(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.LobbyHasEnvInfo());
			}
			
			Button buttonMessages = GetButton("ButtonMessages");
			
			if (buttonMessages)
			{
	            buttonMessages.gameObject.SetActive (false);
			}
		}
		
		protected virtual void InitLobbyLabels()
		{
			// Places each value label left of its title by the title's rendered width; it does
			// nothing when the value labels are absent.
			if (labelNumPlayers == null || labelNumGames == null)
			{
				return;
			}

			Vector3 position = labelNumPlayers.transform.position;
			Vector3 realPosition = labelNumPlayersTitle.transform.position;
			// Puts the value's x at the title's x minus the title's width, keeping y and z. A
			// title at x 2.0 that is 1.5 wide puts the value at 0.5.
			position.x = realPosition.x - labelNumPlayersTitle.renderer.bounds.size.x;
			
			labelNumPlayers.transform.position = position;
	        
			
			position = labelNumGames.transform.position;
			realPosition = labelNumGamesTitle.transform.position;
			position.x = realPosition.x - labelNumGamesTitle.renderer.bounds.size.x;
			labelNumGames.transform.position = position;
		}

		//*******************************************************************************************************
		// Rooms
		//*******************************************************************************************************

		protected override void OnLobbyJoin()
		{
			base.OnLobbyJoin();

			// Refresh to get SocialUserInfo again
			PopupCreateGame createGame = FindPopup<PopupCreateGame>();

			if (createGame != null)
			{
				// A social refresh on join lets an open create-game popup show current social user
				// info.
				createGame.RefreshSocialUI();
			}
	        
	        // The loading popup is closed last, once the lobby join has been handled.
	        ClosePopup<PopupLoading>();
		}

		protected override void OnRoomJoin()
		{
			base.OnRoomJoin();
			
			bool isSquare 		= ScreenUtils.IsSquareDevice();
			bool isTabletType	= ScreenUtils.IsTabletDevice();
			
			// Square screens come first, so a device that is both square and tablet gets the 4:3
			// scene.
			if (isSquare)
			{
				TravelToScene(string.IsNullOrEmpty(AspectRatio4x3GameSceneName) ? "GameScene" : AspectRatio4x3GameSceneName);
			}
			else
			{
				if (isTabletType)
				{			
					TravelToScene(string.IsNullOrEmpty(TabletGameSceneName) ? "GameScene" : TabletGameSceneName);
				}
				else
				{
					TravelToScene(string.IsNullOrEmpty(GameSceneName) ? "GameScene" : GameSceneName);
				}
			}
		}

		//*******************************************************************************************************
		// Update
		//*******************************************************************************************************

		protected override void OnUpdate()
		{
			base.OnUpdate();
			
			// The idle check runs every frame, even while popups are open.
			CheckForIdleAd();
			
			// Touch scrolling runs only when openWidgetContainers holds exactly one entry.
			if (openWidgetContainers.Count == 1)
			{
				// process input
				ProcessInput();
				PostProcessInput();
			}
		}

		private void ProcessInput()
		{
			// Only single-finger input is handled. Phases other than Began, Moved and Ended are
			// ignored.
			if (Input.touchCount == 1)
			{
				Touch touch = Input.GetTouch(0);
		
				// Screen coordinates are converted through the main camera, and z is dropped for
				// the 2D hooks.
				Vector3 touchPos = Camera.main.ScreenToWorldPoint(touch.position);
	            Vector2 touchPos2d = new Vector2(touchPos.x, touchPos.y);
		
				if (touch.phase == TouchPhase.Began)
				{
					OnTouchBeganScroll(touchPos2d);
				}
				else if (touch.phase == TouchPhase.Moved)
				{
					if (playerIsDragging == true)
					{
						OnTouchMovedScroll(touchPos2d);
					}
				}
				else if (touch.phase == TouchPhase.Ended)
				{
					OnTouchEndedScroll();
				}
			}
		}
		
		protected virtual void PostProcessInput()
		{
		}

		protected virtual void OnTouchBeganScroll(Vector2 touchPos)
		{
			// Dragging starts only where CanDrag accepts the point, and the start point is stored
			// for later move deltas.
			if (CanDrag(touchPos) == true)
	        {
	            playerIsDragging = true;
	            lastTouchPosition = touchPos;
	        }
		}

		protected virtual bool CanDrag(Vector2 touchPos)
		{
			// Returns false here, so no drag ever starts unless a subclass overrides this.
			return false;
		}

		protected virtual void OnTouchMovedScroll(Vector2 touchPos)
		{
			lastTouchPosition = touchPos;
		}

		protected virtual void OnTouchEndedScroll()
		{
			playerIsDragging = false;
	    }

	    public bool IsDragging()
	    {
	        return playerIsDragging;
	    }
		
		// popup welcome
		protected virtual void OpenPopupWelcome()
		{
			// Shown only when the welcome feature is on and the player is new. It passes the
			// starting coin amount to the popup.
			if (gameClient.FeaturesWelcomePopup() &&
				gameClient.IsNewPlayer) 
			{
				OpenPopup<PopupWelcome>(delegate(PopupWelcome p)
				{
					p.InitPopup(gameClient.InitialCoins);
				});
			}
		}

		// popup rate app
		protected virtual void OpenPopupRateApp()
		{
			if (gameClient.FeaturesRatePopup() &&
				gameClient.ShowRatePopup)
			{
				// Opens when "popupRateShowed" is missing or holds a different game version. This
				// method never writes that key.
				if (!PlayerPrefs.HasKey ("popupRateShowed"))
				{
					OpenPopup<PopupRate> ();
				}
				else if (PlayerPrefs.GetInt ("popupRateShowed") != gameClient.GameVersion)
				{
					OpenPopup<PopupRate> ();
				}
				
				// Cleared whether or not the popup opened, so the check runs once per time
				// ShowRatePopup is set.
				gameClient.ShowRatePopup = false;
			}
		}

		// DailyBonus
		protected virtual void OpenDailyBonus()
		{
			gameClient.RequestDailyBonus();
		}

		private bool IsSocialBarOpened()
		{
			return false;
		}

		private void CheckForIdleAd()
		{
			// A touch, a held left mouse button, an ad on screen or an open social bar each reset
			// the idle clock.
			if (Input.touchCount > 0 ||
			    Input.GetMouseButton(0) ||
			    PersistentSingleton<AdController, ShowInHierarchy>.Instance.ShowingAd() ||
			    IsSocialBarOpened()) 
			{
				lastInteraction = Time.time;
			}
			
			// Uses the global "idle_ad_timer" (default 60) with a strict comparison. With the last
			// interaction at 10 s, the ad plays at 70.01 s, not at 70 s.
			if (Time.time - lastInteraction > GameController.GetGlobalInt ("idle_ad_timer", 60))
			{
				PersistentSingleton<AdController, ShowInHierarchy>.Instance.PlayAd("idle", false, delegate(bool ok) {
					// nothing
				});
				
				// The clock is reset after requesting the ad, so idle ads repeat at most once per
				// timer period.
				lastInteraction = Time.time;
			}
		}
	}
}
