/*
 * Holds the behaviour shared by every login, lobby and game screen: camera and corner-menu setup,
 * chat wiring, back-button routing, per-frame node updates, notification counting, and handling of
 * lobby-wide server messages. Unity calls OnAwake, OnStart, the PostStart hook and then
 * OnUpdate/Update each frame. Most server messages are registered in RegisterServerCommands and
 * either update gameClient state or open popups. Campaigns, the last error and the gift count live
 * in static fields, so they survive scene changes and are shared by every scene. Leaving a scene
 * goes through TravelToScene, which defers listener removal to the next tick and then fades to the
 * new level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using PriroVio;
using Sfs2X.Core;
using Sfs2X.Entities.Variables;
using BaseEvent=Sfs2X.Core.BaseEvent;
using ISFSArray=Sfs2X.Entities.Data.ISFSArray;
using ISFSObject=Sfs2X.Entities.Data.ISFSObject;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

namespace TaldaRio
{
	public abstract class Scene : WidgetContainer
	{
		#region COMMON
		public enum SceneType
		{
			Login = 1,
			Lobby = 2,
			Game = 4
		}

		/// <summary>
		/// Each subscriber returns its own unread count; UpdateNotificationsWorker sums all of them
		/// rather than using only the last subscriber's return value.
		/// </summary>
		public delegate int OnGatherUnreadCountDelegate();
		public event OnGatherUnreadCountDelegate OnGatherUnreadCount;
		
		/// <summary>
		/// Raised only when the summed unread count differs from NotificationsCount.
		/// </summary>
		public delegate void OnNoticicationsUpdatedDelegate(int newNotifications);
		public event OnNoticicationsUpdatedDelegate OnNoticicationsUpdated;

        public tk2dCamera MainCamera { get; private set; }    
        public ScreenAspectRatio AspectRatio { get; private set; }
	    /// <summary>
	    /// Static, so the gift count reported by the last lobby pong carries over to the next
	    /// scene.
	    /// </summary>
	    public static int Gifts { get; protected set; }
	    /// <summary>
	    /// Set by PreTravelToScene so ClearServerListeners runs on the next OnUpdate instead of in
	    /// the middle of the travel call.
	    /// </summary>
	    private bool ClearListenersOnNextTick = false;
		/// <summary>
		/// Static together with lastErrorMsg so an error set just before a scene change can still
		/// be shown by the next scene through CheckForFrontendError.
		/// </summary>
		protected static int lastErrorCode = 0;
		protected static string lastErrorMsg = null;

        public abstract SceneType GetSceneType();
        
		public List<UserVariables> PlayerList = new List<UserVariables>();
		/// <summary>
		/// Nodes whose actions are ticked every frame by OnUpdate; AddNode keeps entries unique.
		/// </summary>
		public List<Node> ActiveNodes = new List<Node>();
		
        public bool IsLogin { get { return GetSceneType() == SceneType.Login; } }
        public bool IsLobby { get { return GetSceneType() == SceneType.Lobby; } }
        public bool IsGame { get { return GetSceneType() == SceneType.Game; } }

        
        // Corner Menus
        public int TopMenuBaseSortingLayer = 0;
        public GameObject LeftCornerMenuTemplate = null;
        public CornerMenu LeftCornerMenu { get; private set; }
        public GameObject RightCornerMenuTemplate = null;
        public CornerMenu RightCornerMenu { get; private set; }

        // Chat info
        public int CornerMenuBaseSortlingLayer = 200;
        public int ChatBaseSortlingLayer = 300;

		public LoadingSreenManager LoadingSreen { get; private set; }
		public GameObject LoadingScreenTemplate = null;
		public WidgetChat ChatWidget { get; protected set; }
		public GameObject NotifyIconTemplate = null;
		/// <summary>
		/// Starts at -1 in OnAwake so the first count, even 0, differs and raises
		/// OnNoticicationsUpdated.
		/// </summary>
		public int NotificationsCount { get; private set; }
		private bool UpdateNotificationsOnNextTick = false;
		public bool IsLoadingPopupOpen = false;
        public bool IsPaused { get; private set; }

		/// <summary>
		/// Zone whose campaigns could not be shown yet; -1 means none, and OnReceivedCampaignList
		/// retries any zone of 0 or above once the list arrives.
		/// </summary>
		protected int lastCampaignZoneFail = -1;
		protected bool updatePlayersOnNextTick = false;
        /// <summary>
        /// Static list of campaigns, each with its matched action under "a" and packs under "pk",
        /// sorted by "ord"; shared by all scenes.
        /// </summary>
        protected static List<ISFSObject> campaignList = new List<ISFSObject>();
        /// <summary>
        /// True while a campaign popup is open; ShowCampaigns waits on it so only one campaign
        /// popup shows at a time.
        /// </summary>
        protected bool showingCampaign = false;

		protected Scene() : base()
		{
		}

        protected override void OnAwake()
        {
            base.OnAwake();
			// Registers this scene with GameController first, so code reached during the rest of
			// setup can already find the current scene.
			GameController.SetCurrentScene(GetComponent<Scene>());
			// Requires a GameObject named "GameCamera" carrying a tk2dCamera; without it this line
			// throws and the rest of OnAwake does not run.
			MainCamera = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
			AspectRatio = ScreenUtils.GetAspectRatio(MainCamera.camera.aspect);
			Debug.Log(string.Format("Base Scene OnAwake; AspectRatio: {0}, TK2DPlatform: {1}", AspectRatio,
				ScreenUtils.CurrentScreenTk2dPlatform()));
			NotificationsCount = -1;
			
            // Each corner menu is built only when both its template and its lower-corner anchor
            // exist; otherwise the property stays null and PostStart skips it.
            if(LeftCornerMenuTemplate != null)
            {
                var cameraAnchor = GetChildWidget<tk2dCameraAnchor>("Anchor (LowerLeft)");
                if(cameraAnchor != null)
                {
                    GameObject obj = Instantiate( LeftCornerMenuTemplate) as GameObject;
                    // Parented under the anchor with the anchor's scale and zero local position,
                    // so the menu sits exactly on the screen corner.
                    obj.transform.parent = cameraAnchor.transform;
                    obj.transform.localScale = cameraAnchor.transform.localScale;
                    obj.transform.localPosition = Vector3.zero;
                    obj.IncSortingOrderRecursively(CornerMenuBaseSortlingLayer);
                    LeftCornerMenu = obj.GetComponent<CornerMenu>();
					LeftCornerMenu.UpdateMinSortingOrder();
                }
            }

            if(RightCornerMenuTemplate != null)
            {
                var cameraAnchor = GetChildWidget<tk2dCameraAnchor>("Anchor (LowerRight)");
                if(cameraAnchor != null)
                {
                    GameObject obj = Instantiate( RightCornerMenuTemplate) as GameObject;
                    obj.transform.parent = cameraAnchor.transform;
                    obj.transform.localScale = cameraAnchor.transform.localScale;
                    obj.transform.localPosition = Vector3.zero;
                    obj.IncSortingOrderRecursively(CornerMenuBaseSortlingLayer);
                    RightCornerMenu = obj.GetComponent<CornerMenu>();
	                RightCornerMenu.UpdateMinSortingOrder();
                }
            }
            
            // The two references are exchanged after creation: LeftCornerMenu ends up holding the
            // menu built from RightCornerMenuTemplate under the lower-right anchor, and
            // RightCornerMenu the one from the left template.
            var boot = RightCornerMenu;
            RightCornerMenu = LeftCornerMenu;
            LeftCornerMenu = boot;
            
            if(LoadingScreenTemplate != null)
            {
                var obj = Instantiate(LoadingScreenTemplate) as GameObject;
                LoadingSreen = obj.GetComponent<LoadingSreenManager>();
                
                // A template without a LoadingSreenManager is destroyed again, leaving
                // LoadingSreen null.
                if(LoadingSreen == null)
                {
                    Utils.Destroy(obj);
                }
            }
            
            // PostStart is hooked here, so corner menus, notifications and music are refreshed
            // only after the start phase has finished.
            OnPostStart += PostStart;
        }

		/// <summary>
		/// Scene-specific settings, looked up by the scene's name, win when they name a non-empty
		/// track; otherwise the global settings pick the game or non-game path. The Shouter gets
		/// the first chance to play music, and AudioManager plays the chosen path only when there
		/// is no Shouter or ShoutMusic returns false.
		/// </summary>
		protected virtual void CheckForBackgroundMusic()
		{
			ProjectSettings.SceneItemSettingsEntry customSettings = ProjectSettings.GetSceneSettings(name);
			float defaultBackVolume;
			string backroundMusicPath = null;
			if(customSettings != null && !string.IsNullOrEmpty(customSettings.BackgroundMusic)) {
				defaultBackVolume = customSettings.DefaultBackgroundVolume;
				backroundMusicPath = customSettings.BackgroundMusic;
			} else {
				var settings = ProjectSettings.GetInstance();
				ProjectSettings.MusciSettingsEntry musicSettings = settings.MusicSettings;
				defaultBackVolume = musicSettings.DefaultBackgroundVolume;
				backroundMusicPath = !IsGame? musicSettings.BackgroundMusicPath : musicSettings.GameBackgroundMusicPath;
			}

            if (gameClient.Shouter != null)
				gameClient.Shouter.EnableMusic(true);
			if (gameClient.Shouter == null ||
                !gameClient.Shouter.ShoutMusic(IsGame ? CommonShouterKeys.BackgroundMusicGame : CommonShouterKeys.BackgroundMusic)) {
				AudioManager.Instance.PlayBackgroundMusic(backroundMusicPath, defaultBackVolume);
			}
		}

		/// <summary>
		/// Returning null or empty means the scene has no chat; subclasses override this with the
		/// child widget's name.
		/// </summary>
		protected virtual string  GetChatWidgetName()
		{
			return null;
		}

		void CacheChatWidget()
		{
			string widgetName = GetChatWidgetName();
			// The chat validity hook is attached here and detached in OnDie, so both must stay
			// paired.
			ChatWidget = string.IsNullOrEmpty(widgetName) ? null : GetChildWidget<WidgetChat>(widgetName);
			if (ChatWidget == null)
			{
			    Debug.Log("Current scene does not have a chat spawned, chat wont be supported");
			    
            }else{
                 ChatWidget.OnCheckValidMessage += OnCheckValidMessage;
            }
		}
		
		/// <summary>
		/// Keeps a chat message only when its locale matches the chat locale ignoring case; "pt-BR"
		/// and "pt-br" match.
		/// </summary>
		protected virtual bool OnCheckValidMessage (WidgetChat.LoggedChatMessage msg, string chatLocale)
		{
            return msg.Locale.EqualsIgnoreCase(chatLocale);
		}
		
		protected override void OnStart()
		{
			base.OnStart();
			// The open-container stack is reset per scene and this scene is pushed as its bottom
			// entry, so a back press that no popup consumes reaches the scene itself.
			openWidgetContainers.Clear();
			// Back buton closing stuff
			openWidgetContainers.Add(this);
			CacheChatWidget();
		}
		
		protected virtual void PostStart(Node scene)
		{
			if(LeftCornerMenu != null) {
				LeftCornerMenu.RefreshOptionsButtons();
			}
			if(RightCornerMenu != null)
			{
				RightCornerMenu.RefreshOptionsButtons();
			}
			// Only schedules the count; the actual gathering happens in the next OnUpdate.
			UpdateNotifications();
			
			CheckForBackgroundMusic();
		}
		
		protected override void OnUpdate()
		{
			base.OnUpdate();
			// Deferring the count to the frame update means several UpdateNotifications calls in
			// one frame cost a single gather.
			if(UpdateNotificationsOnNextTick) {
				UpdateNotificationsWorker();
			}
            if (IsLobby || IsGame)
	        {
		        StoreController.ConditionalShowVerificationMessage();
	        }
	        
			if (ClearListenersOnNextTick) ClearServerListeners();

			// Null entries are removed first; destroyed Unity objects compare equal to null, so
			// dead nodes are dropped before being ticked with the real (unscaled) delta time.
			if (ActiveNodes != null && ActiveNodes.Count > 0) {
				float delta = GameController.GetInstance().RealDeltaTime;
				ActiveNodes.RemoveAll(l => l == null);
				// Count is read on every pass, so a node added during an UpdateActions call is
				// also ticked in the same frame.
				for(int i = 0; i < ActiveNodes.Count; ++i) {
					ActiveNodes[i].UpdateActions(delta);
				}
			}
		}

		protected override void Update()
		{
			base.Update();
			CheckForBackButton();
		}

		/// <summary>
		/// Escape is offered to open containers from the most recently opened down; the first one
		/// returning true consumes the press and lower ones, including the scene, never see it.
		/// </summary>
		void CheckForBackButton()
		{	
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				// Check from the last to the first;
				for (int i = openWidgetContainers.Count-1; i >= 0; --i) {
					if (i < 0 || i >= openWidgetContainers.Count) continue;
					if (openWidgetContainers[i].OnBackButtonPressed()) {
						return;
					}
				}
			}
		}
		
		/// <summary>
		/// Updates the notification icon.
		/// It will happen on the next frame update.
		/// </summary>
		public void UpdateNotifications()
		{
			UpdateNotificationsOnNextTick = true;
			
		}

		/// <summary>
		/// Updates the notification icon.
		/// It will happen now.
		/// </summary>
		void UpdateNotificationsWorker()
		{
			// Cleared first so a request made by a subscriber during gathering schedules another
			// pass on the next tick.
			UpdateNotificationsOnNextTick = false;
			int notifications = 0;

			if(OnGatherUnreadCount != null) {
				// Each subscriber is invoked on its own so every count is added; with two
				// subscribers returning 2 and 3, notifications becomes 5.
				foreach(var subscriber in OnGatherUnreadCount.GetInvocationList()) {
					OnGatherUnreadCountDelegate OnGatherUnreadCountHandler = subscriber as OnGatherUnreadCountDelegate;
					if(OnGatherUnreadCountHandler != null) {
						notifications += OnGatherUnreadCountHandler();
					}
				}
			}
			if(notifications != NotificationsCount) {
				NotificationsCount = notifications;
				if(OnNoticicationsUpdated != null) OnNoticicationsUpdated(NotificationsCount);
			}
		}

		/// <summary>
		/// Adds to node.
		/// </summary>
		/// <param name="node">Node.</param>
		public void AddNode(Node node)
		{
			// Duplicates are ignored, so a node is never ticked twice per frame.
			if (ActiveNodes == null) return;
			if (ActiveNodes.Contains(node)) return;

			ActiveNodes.Add(node);
		}

		/// <summary>
		/// Remove Node specified on node.
		/// </summary>
		/// <param name="node">node</param>
		/// <returns>true if the removing operation is success</returns>
		public bool RemoveNode(Node node)
		{
			if (ActiveNodes == null) return false;
			// Returns false when the node was not in the list.
			return ActiveNodes.Remove(node);
		}

		protected override void OnDie()
		{
			base.OnDie();
			// Drops all node references so no node is ticked through this scene after it dies.
			ActiveNodes.Clear();
            if (ChatWidget != null)
            {
                ChatWidget.OnCheckValidMessage -= OnCheckValidMessage;
            }
		}

		protected virtual void OnApplicationPause(bool pauseStatus)
		{
			IsPaused = pauseStatus;
		}

		public virtual void OnConnectionJobChanged()
		{
		}
		
		#endregion
		
		#region SERVER
		
		protected override void RegisterServerCommands()
		{
			base.RegisterServerCommands();
			Debug.Log(Time.realtimeSinceStartup + " : RegisterServerCommands Scene");

			// Each event name is bound to one handler; most handlers are virtual so derived scenes
			// can replace the reaction while keeping the subscription.
			SubscribeToServerEvent(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
            
            SubscribeToServerEvent(SFSEvent.ROOM_JOIN, OnReceivedRoomJoin);
            SubscribeToServerEvent(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);

            SubscribeToServerEvent("UserVariablesInitialized", OnUserVariablesInitialized);
            SubscribeToServerEvent("lobby.listfriends", OnReceivedListFriends);
            SubscribeToServerEvent("friend.online", (c) => OnFriendUpdate(c, true));
            SubscribeToServerEvent("friend.offline", (c) => OnFriendUpdate(c, false));
            SubscribeToServerEvent("lobby.levelUp", OnReceivedLevelUp);
			SubscribeToServerExtension("lobby.payment", OnReceivedPayment);
			SubscribeToServerEvent("lobby.userVariables", OnReceivedLobbyUserVariables);
            SubscribeToServerEvent("playerStatus", OnReceivedPlayerStatus);

			SubscribeToServerEvent("currency.packs", OnReceivedCurrencyPacks);
			SubscribeToServerEvent("campaign.list", OnReceivedCampaignList);
			
        
            SubscribeToServerEvent("lobby.og", OnReceivedLobbyOG);
            SubscribeToServerEvent("lobby.achievement", OnReceivedAchievement);
			SubscribeToServerEvent("lobby.achievedAchievements", OnReceivedAchievedAchievements);
            SubscribeToServerEvent("error", OnReceivedError);
			SubscribeToServerEvent("store.gifts", OnReceivedGifts);

			SubscribeToServerEvent(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);
			SubscribeToServerEvent(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);

			SubscribeToServerEvent("lobby.profile", OnReceivedProfile);

			// Store related
			SubscribeToServerExtension("store.itemsByEquipmentType", OnReceivedItemsByEquipmentType);
			SubscribeToServerExtension("store.openInventory", OnReceivedOpenInventory);
			SubscribeToServerExtension("store.inventory", OnReceivedInventory);

			SubscribeToServerEvent("lobby.listUsers", OnReceivedLobbyUsers);
			SubscribeToServerExtension("lobby.listRanges", OnReceivedListRanges);
		}

		protected virtual void OnReceivedListRanges(ISFSObject obj) {
			// Missing arrays fall back to empty ones, so UpdateRanges always receives lists,
			// possibly empty.
			var loyaltyRanges = obj.GetArray("loyalty", new SFSArray());
			var levelRanges = obj.GetArray("status", new SFSArray());
			
			gameClient.Player.UpdateRanges(
				SFSObjectWrapper<RangeInfo>.CreateFromArray(loyaltyRanges),
				SFSObjectWrapper<RangeInfo>.CreateFromArray(levelRanges)
			);
		}

		protected virtual void OnReceivedInventory(ISFSObject obj)
		{
			// Replaces the whole cached inventory with one built from the server object.
			gameClient.PlayerInventory = new Inventory(obj);
		}

		protected virtual void OnReceivedOpenInventory(ISFSObject obj)
		{
		}

		protected virtual void OnReceivedItemsByEquipmentType(ISFSObject obj)
		{
		}

		/// <summary>
		/// The static Gifts count is refreshed when it changes, but CheckForGifts runs on every
		/// pong with the reported count.
		/// </summary>
		public virtual void OnReceivedLobbyPong(int games, int players, int gifts)
		{
			if(gifts != Gifts)
			{
				Gifts = gifts;
			}
			GameController.GetInstance().GiftController.CheckForGifts(gifts);
		}

		public void DumpPlayerList()
		{
			Debug.Log("> Player List ["+PlayerList.Count+"]:\n\n");
			for(int i = 0; i < PlayerList.Count; ++i) {
				Debug.Log("[" + i + "]" + ":" + PlayerList[i]);
			}
			Debug.Log("-----------------------------\n\n");
			
		}

		/// <summary>
		/// Sets the server-side error.
		/// </summary>
		/// <param name="errorMsg">Error message.</param>
		/// <param name="errorCode">Error code.</param>
		/// <param name="logout">If set to <c>true</c> logout after displaying the error message.</param>
		public void SetFrontendError(string errorMsg, int errorCode, bool logout = false, bool showNow = false)
		{
			Debug.LogWarning("SetFrontendError: " + errorMsg);
			lastErrorCode = errorCode;
			lastErrorMsg = errorMsg;
			if(logout) {
				GameController.GetInstance().Connection.ForceDisconnect(DisconnectionFlag.GoToLogin.True, DisconnectionFlag.ClearToken.False, DisconnectionFlag.SfsOnly.False);
			} else if(showNow) {
				CheckForFrontendError();
			}
		}

		/// <summary>
		/// Returns true when a stored message exists and an error popup is requested. The message
		/// is cleared only inside the popup's init callback, so it stays pending until the popup
		/// actually initialises.
		/// </summary>
		protected bool CheckForFrontendError()
		{
			if(!String.IsNullOrEmpty(lastErrorMsg)) {
				Debug.Log(string.Format("CheckForFrontendError: {0} [{1}]", lastErrorMsg, lastErrorCode));
				// Any loading popup is closed first so the error is not left behind it.
				ClosePopup<PopupLoading>();
				OpenPopup<PopupError>(
					p => {
						p.SetText(lastErrorMsg);
						p.SetFeedback(PopupError.FeedbackType.Error); 
						lastErrorMsg = String.Empty;
						lastErrorCode = 0;
					}
					);
				return true;
			}
			return false;
		}

		protected virtual void OnAdminMessage(ServerCommand command)
        {
			BaseEvent e = command.SmartFoxEvent;
			// Expects a "message" string in the event parameters; the cast throws if the value is
			// not a string.
			string message = (string)e.Params["message"];
			OpenPopup<PopupSystem>(p => p.Init(message, PopupSystem.CustomType.SimpleMessage));
		}
		
		/// <summary>
		/// Corpo executado quando o cliente recebeu o evento avisando que entrou na sala.
		/// </summary>
		/// <param name="command">valores recebidos do servidor</param>
		protected virtual void OnReceivedRoomJoin(ServerCommand command)
		{
	        BaseEvent e = command.SmartFoxEvent;
			Room v_room = (Room)e.Params["room"];
					
			// A game room unsubscribes the chat and any other room subscribes it, so chat is
			// active only outside game rooms.
			if(v_room.IsGame) {
				OnRoomJoin();
			} else {
				OnLobbyJoin();
			}
		}
		
		protected virtual void OnRoomJoin()
		{
			if(gameClient.ChatSubscribed) {
				gameClient.RequestUnsubscribeChat();
			}

		}

		
		protected virtual void OnLobbyJoin()
		{
			if(!gameClient.ChatSubscribed)
			{
				gameClient.RequestSubscribeChat();
			}
		}

		/// <summary>
		/// Corpo executado quando o cliente recebe erro ao entrar em uma sala
		/// </summary>
		/// <param name="command"></param>
		protected virtual void OnRoomJoinError(ServerCommand command)
		{
		}

        protected virtual void OnReceivedPlayerStatus(ServerCommand command)
        {
            BaseEvent e = command.SmartFoxEvent;
            var obj = e.Params["params"] as SFSObject;
            Debug.Log("player status: " + obj.GetDump(true));

            // The whole command is kept on gameClient so the player status can be handled later,
            // outside this scene.
            gameClient.CachedPlayerStatusCommand = command;
        }

		private void OnReceivedListFriends(ServerCommand command)
        {
			BaseEvent e = command.SmartFoxEvent;

			var obj = e.Params["params"] as SFSObject;

            // An empty friend array "f" triggers a lobby user request instead; that reply arrives
            // as "lobby.listUsers" and OnReceivedLobbyUsers adds its "ud" array as friends.
            ISFSArray friends = obj.GetSFSArray("f");
            if(friends.Count <= 0)
            {
                gameClient.RequestLobbyUsers();
                return;
            }
			
			gameClient.Player.AddFriends(obj);
		}
		

		/// <summary>
		/// Marks as connected every friend that has a server, is not the local player and is in a
		/// different video game; for example a friend on another game with a server becomes true in
		/// FriendsConnected, while one in this game is skipped.
		/// </summary>
		public void OnReceivedNewListFriends(List<FriendExtract> friends)
		{			
			if(friends.Count <= 0)
			{
				return;
			}

			gameClient.Player.AddFriends(friends);
			
			if(gameClient.FriendsConnected == null)
			{
				gameClient.FriendsConnected = new Dictionary<long, bool>();
			}
			
			for(int i = 0; i < friends.Count; i++)
			{
				var isCurrentPlayer = friends[i].Relationship.User.Id == gameClient.Player.UserVariables.TalsavikId;
				var isNotInCurrentVideoGame = friends[i].VideoGame.Id != gameClient.IdVideoGame;
				if(friends[i].Server != null)
				{
					if(isCurrentPlayer == false)
					{
						if(isNotInCurrentVideoGame)
						{
							gameClient.FriendsConnected[friends[i].Relationship.User.Id] = true;
						}

					}

				}
			}
		}
		
		private void OnFriendUpdate(ServerCommand command, bool online = false)
		{

			BaseEvent e = command.SmartFoxEvent;
			
			var obj = e.Params["params"] as SFSObject;
			// A missing "idUser" defaults to -1, and only positive ids trigger a friend info
			// request with the online flag.
			long idUser = obj.GetLong("idUser", -1L);
			if(idUser > 0) {
				PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.RequestFriendInfo(idUser, online);
			}
		}
		
		
		/// <summary>
		/// Friends who are the local player or in this video game are ignored; otherwise the id
		/// leaves FriendsConnected and every matching Friend entry is marked offline.
		/// </summary>
		public void OnFriendOffline(FriendExtract friend)
		{
			var isCurrentPlayer = friend.Relationship.User.Id == gameClient.Player.UserVariables.TalsavikId;
			var isInCurrentVideoGame = friend.VideoGame.Id == gameClient.IdVideoGame;
			if(isCurrentPlayer || isInCurrentVideoGame)
			{				
				return;
			}

			long idUser = friend.Relationship.User.Id;
			gameClient.FriendsConnected.Remove(idUser);

			for(int i = 0; i < gameClient.Player.Friends.Count; i++)
			{
				Friend f = gameClient.Player.Friends[i];
				if(f.TalsavikId == idUser) {
					f.Online = false;
				}
			}

		
		}

		/// <summary>
		/// Only friends with a server, who are not the local player and are in another video game,
		/// are processed, and only when the friend list already has entries.
		/// </summary>
		public void OnReceivedNewFriend(FriendExtract friend)
		{			
			var isCurrentPlayer = friend.Relationship.User.Id == gameClient.Player.UserVariables.TalsavikId;
			var isInCurrentVideoGame = friend.VideoGame.Id == gameClient.IdVideoGame;
			if(friend.Server == null || isCurrentPlayer || isInCurrentVideoGame)
			{				
				return;
			}
			
			if(gameClient.FriendsConnected == null) {
				gameClient.FriendsConnected = new Dictionary<long, bool>();
			}

			if(gameClient.Player.Friends.Count > 0)
			{

				gameClient.Player.UpdateFriend(friend);

                var online = friend.Server != null;

				var user = friend.Relationship.User;

                var idFriend = user.Id;
                // Falls back to the real name when there is no nickname.
                var nameOfFriend = user.Nickname ?? user.RealName;

                // A toast is shown only when the friend enters FriendsConnected for the first
                // time, so repeated online updates do not raise repeated toasts.
                var openToast = false;

                var contains = gameClient.FriendsConnected.ContainsKey(idFriend);
				if(!contains) {
                    gameClient.FriendsConnected.Add(idFriend, online);
                    openToast = true;
                } else if (!online) {
                    if (contains) {
                        gameClient.FriendsConnected.Remove(idFriend);
                    }
                }

                if (online) {
                    if (openToast) {
	                    // Toasts also depend on the friends-connection toast feature being enabled
	                    // on gameClient.
	                    if (gameClient.FeaturesFriendsConnectionToasts())
	                    {
		                    var data = new FriendToastData( idFriend, nameOfFriend, 10f);
		                    PersistentSingleton<ToastManager, ShowInHierarchy>.Instance.AddNewToastData<FriendToastData>(data);
	                    }
                    }
                }
			}
		}
		
		/// <summary>
		/// Same connected-friends bookkeeping as OnReceivedNewFriend, but read from a server
		/// object: "online" defaults to false, "id" to -1 and the name comes from "nickname".
		/// </summary>
		private void OnReceivedUpdateFriends(ServerCommand command)
		{
			BaseEvent e = command.SmartFoxEvent;

			if(gameClient.FriendsConnected == null)
			{
				gameClient.FriendsConnected = new Dictionary<long, bool>();
			}

			var obj = e.Params["params"] as SFSObject;

            if (gameClient.Player.Friends.Count > 0)
            {
                
                gameClient.Player.UpdateFriend(obj);

                var online = obj.GetBool("online", false);
                var idFriend = obj.GetLong("id", -1L);
                var nameOfFriend = obj.GetUtfString("nickname");

                var openToast = false;
                // A friend not yet tracked is added with its online flag and toasted if online; a
                // tracked friend that reports offline is removed, so the next online update toasts
                // again.
                if(!gameClient.FriendsConnected.ContainsKey(idFriend))
                {   
                    gameClient.FriendsConnected.Add(idFriend, online);
                    openToast = true;
                }
                else if(!online && gameClient.FriendsConnected.ContainsKey(idFriend))
                {
                    gameClient.FriendsConnected.Remove(idFriend);
                }


                if (online)
                {
                    if (openToast)
                    {
                        var data = new FriendToastData( idFriend, nameOfFriend, 10f);
                        PersistentSingleton<ToastManager, ShowInHierarchy>.Instance.AddNewToastData<FriendToastData>(data);
                    }
                }
            }
        }

		private void OnReceivedLobbyUsers(ServerCommand command)
		{
			
			BaseEvent e = command.SmartFoxEvent;

			var obj = e.Params["params"] as SFSObject;
			var usersData = obj.GetSFSArray("ud");
			gameClient.Player.AddFriends(usersData);
		}

        protected virtual void OnReceivedLevelUp(ServerCommand command)
        {
            BaseEvent e = command.SmartFoxEvent;
            var obj = (SFSObject)e.Params["params"];
            // The level-up popup opens one second after the event through the coroutine overload
            // below.
            StartCoroutine(OpenPopupLevelUp(obj, 1f));
        }
		
        protected virtual void OnReceivedPayment(ISFSObject obj) {
        }
		
        /// <summary>
        /// Waits the given seconds and then calls the virtual overload, which derived scenes can
        /// replace to change the popup.
        /// </summary>
        IEnumerator OpenPopupLevelUp(SFSObject parameters, float secondsToOpen)
        {
            yield return new WaitForSeconds(secondsToOpen);
            OpenPopupLevelUp(parameters);
        }

	    protected virtual void OpenPopupLevelUp(SFSObject parameters)
	    {
		    OpenPopup<PopupLevelUp>(p => p.InitPopup(parameters, gameClient.Player.Friends));
	    }

        private void OnReceivedProfile(ServerCommand command)
        {
            BaseEvent e = command.SmartFoxEvent;
	        SFSObject parameters = (SFSObject)e.Params["params"];
	        OpenPopup<PopupUserProfile>(p => p.InitPopup(parameters));
        }

        protected virtual void OnReceivedCurrencyPacks(ServerCommand command)
        {
            BaseEvent e = command.SmartFoxEvent;
            SFSObject parameters = e.Params["params"] as SFSObject;
            ISFSArray currencyPacks = parameters.GetSFSArray("cp");
            // The store is closed and reopened so it is initialised with the packs from this reply
            // rather than its earlier data.
            ClosePopup<PopupStore>();
            OpenPopup<PopupStore>(p => p.Init(currencyPacks));
        }
        
		/// <summary>
		/// Once user variables exist, friends, ranges, server time and campaigns are requested; the
		/// campaign reply lands in OnReceivedCampaignList.
		/// </summary>
		private void OnUserVariablesInitialized(ServerCommand command)
		{
			gameClient.RequestLobbyListFriends();			
			gameClient.RequestRanges();
			gameClient.RequestTimeServer();
			gameClient.RequestCampaignList();
		}


        protected virtual void OnReceivedLobbyUserVariables(ServerCommand command)
        {
            
	        
        }

        protected virtual void OnReceivedLobbyOG(ServerCommand command)
        {
	        SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
	        // Replies without "method", or POST replies without "action" or "params", are dropped
	        // silently.
	        if (!parameters.ContainsKey("method")) return; // bad server response.
	        string method  =parameters.GetUtfString("method");
	        
	        if (method == "POST") // handle post
	        {
		        if (!parameters.ContainsKey("action")) return;
		        if (!parameters.ContainsKey("params")) return;
		        
		        string action = parameters.GetUtfString("action");
		        // "params" is a flat list of key/value pairs: ["k1","v1","k2","v2"] becomes {k1:
		        // v1, k2: v2}; a repeated key keeps its last value.
		        var array = parameters.GetUtfStringArray("params");
		        var params_ = new Dictionary<string, string>(array.Length);
		        for (int i = 0; i < array.Length; i+=2)
		        {
					params_[array.GetValue(i) as string] = array.GetValue(i+1) as string;
		        }
		        FacebookController.PostOpenGrahStory(action, params_);
	        }
        }
        
        protected virtual void OnReceivedAchievement(ServerCommand command)
        {
            SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
            // Every achievement gets a toast; it is posted to Facebook only when its type "t" is
            // "A" and it carries an "fb" value.
            PersistentSingleton<ToastManager, ShowInHierarchy>.Instance.AddNewToastData( new Achievement(parameters));
            string type = parameters.GetUtfString("t");
            if(type == "A" && parameters.ContainsKey("fb"))
            {
                FacebookController.PostAchievement(parameters.GetUtfString("fb"));
            }
        }

		protected virtual void OnReceivedAchievedAchievements(ServerCommand command)
		{
			BaseEvent e = command.SmartFoxEvent;
			SFSObject parameters = e.Params["params"] as SFSObject;
			AchievementList achievementList = new AchievementList(parameters);
			OpenPopup<PopupAchievements>(p => p.InitAchievementList(achievementList));
		}

        /// <summary>
        /// Sets showingCampaign before opening; the flag is cleared only when OpenPopup invokes the
        /// second callback, which ShowCampaigns relies on to show popups one at a time.
        /// </summary>
        protected void OpenCampaignPopup<T>(Action<T> onLoaded) where T : PopupCampaign
        {
            showingCampaign = true;
            OpenPopup<T>(p => onLoaded(p), e => {
                showingCampaign = false;
            });
        }
        /// <summary>
        /// Waits until server time is known, then shows the campaigns of the given zone in "ord"
        /// order. The zone is recorded as failed first and is reset to -1 only when a popup
        /// actually opens, so a list that arrives later makes OnReceivedCampaignList run this again
        /// for the same zone.
        /// </summary>
        public IEnumerator ShowCampaigns(int campaignZone)
        {
            while (gameClient.ServerTime <= 0)
                yield return null;
            
            lastCampaignZoneFail = campaignZone;
            if (campaignList != null && campaignList.Count > 0)
            {

                var zoneCampaignList = new List<ISFSObject>(campaignList.Count);
                
                // Walking backwards keeps indices valid while zone-0 campaigns are removed, so
                // they are shown only once, and it collects matches in reverse order.
                for (int i = campaignList.Count - 1; i >= 0; i--)
                {
                    
                    var campaign = campaignList[i];
                    var action = campaign.GetObject("a", null);
                    // A missing "ts", or a campaign with no action attached, gives 255, which no
                    // zone passed by callers is expected to match.
                    byte ctx = action != null ? action.GetByte("ts", 255) : (byte)255;
                    // The backward collection reverses the sorted order, and the second backward
                    // loop restores it: with ords 1, 2, 3 the zone list holds 3, 2, 1 and popups
                    // open for 1, 2, 3.
                    if (ctx == campaignZone)
                    {
                        zoneCampaignList.Add(campaign);
                        if (ctx == 0)
                        {
	                        campaignList.RemoveAt(i);
                        }
                    }

                }

                for (int i = zoneCampaignList.Count - 1; i >= 0; i--)
                {
                    var campaign = zoneCampaignList[i];
					
                    var action = campaign.GetObject("a", null);
                    byte gtx = action.GetByte("z", 255);

					long dateInit = campaign.GetLong("di", 0L);
					ISFSArray packs = campaign.GetArray("pk", null);

	                // Blocks until any campaign popup already open is closed before considering
	                // the next one.
	                while (showingCampaign)
		                yield return null;
                    
	                // Campaigns whose start time "di" is still in the future are skipped; a
	                // missing "di" reads as 0 and counts as started.
	                if (dateInit <= gameClient.ServerTime)
	                {
		                // Only actions with "z" equal to 0 open a popup, and a campaign with more
		                // than one pack only logs a warning.
		                if (gtx == 0)
		                {
			                if (packs != null && packs.Size() > 1)
			                {
				                Debug.LogWarning("Received a campaign with more than 1 pack.");
			                }
			                else
			                {
				                void Opener(PopupCampaignSingle p) => p.Init(campaign, gameClient.ServerTime);
				                OpenCampaignPopup<PopupCampaignSingle>(Opener);
			                }
		                }

		                // Reaching here with a popup open means the zone was served, so no retry
		                // is scheduled.
		                if (showingCampaign) lastCampaignZoneFail = -1;
	                }
	                while (showingCampaign)
		                yield return null;

               }

			}
        }
		/// <summary>
		/// Rebuilds the static campaign list from three parallel arrays: each campaign gets the
		/// first action whose "c" ids include the campaign id, stored under "a", and the packs
		/// whose "ad" ids include that action's id, stored under "pk".
		/// </summary>
		protected virtual void OnReceivedCampaignList(ServerCommand command)
		{
			BaseEvent e = command.SmartFoxEvent;
			
			SFSObject parameters = (SFSObject) e.Params["params"];
			ISFSArray campaigns = parameters.GetSFSArray("c");
			ISFSArray actions = parameters.GetSFSArray("a");
			ISFSArray packs = parameters.GetSFSArray("pk");

			if (campaignList == null)
				campaignList = new List<ISFSObject>();
			campaignList.Clear();
			for(int i = 0; i < campaigns.Size(); i++)
			{
				ISFSObject camp = campaigns.GetObject(i, null);
				// With no matching action actId stays 0, and packs are then matched against 0.
				int actId = 0;
				for(int x = 0; x < actions.Size(); x++)
				{
					ISFSObject aux = actions.GetObject(x, null);
					int[] actCampaignArray = aux.GetIntArray("c", null) ?? new int[0];
					foreach(var n in actCampaignArray)
					{
						if(n == camp.GetInt("id", -1))
						{
							camp.PutSFSObject("a",aux);
							actId = aux.GetInt("id", -1);
							break;
						}
					}
					if (actId != 0) 
						break;
				}
				
				var gifts = SFSArray.NewInstance();
				for(int y = 0; y < packs.Size(); y++)
				{
					ISFSObject pack = packs.GetObject(y, null);
					int[] packActionsArray = pack.GetIntArray("ad", null) ?? new int[0];
					foreach(var n in packActionsArray)
					{
						if(n == actId)
						{
							gifts.AddSFSObject(pack);
							break;
						}
					}
				}
				
				// "pk" is written only when at least one pack matched, so ShowCampaigns reads a
				// null pack array otherwise.
				if (gifts.Size() > 0)
					camp.PutSFSArray("pk", gifts);

				campaignList.Add(camp);

			}

			// order received campaigns by `ord`
			campaignList.Sort((x,y) => 
				/* ord is not mandatory by the server side */{
					// Campaigns without "ord" sort as 99; one with ord 5 comes before one without
					// ord.
					int xord = !x.ContainsKey("ord") ? 99 : x.GetInt("ord");
					int yord = !y.ContainsKey("ord") ? 99 : y.GetInt("ord");
					return xord.CompareTo(yord);
				});


			// Retries the zone that ShowCampaigns could not serve, on GameController's coroutine
			// runner and through whichever scene is current.
			if (lastCampaignZoneFail >= 0)
				GameController.GetInstance().StartCoroutine(GameController.GetCurrentScene().ShowCampaigns(lastCampaignZoneFail));


		}

		protected virtual void OnReceivedGifts(ServerCommand command) {
			SFSObject parameters = (SFSObject) command.SmartFoxEvent.Params["params"];
			// A missing "t" becomes -1 and a missing "gifts" array an empty one before both reach
			// the gift controller.
			long time = parameters.GetLong("t", -1);
			ISFSArray giftsDataList = parameters.GetArray("gifts", null) ?? new SFSArray();
			GameController.GetInstance().GiftController.HandlePendingGifts(time, SFSObjectWrapper<Gift>.CreateFromArray(giftsDataList));
		}

		public virtual void OnGiftsReceived(List<Gift> pendingGifts)
		{
		}

		protected virtual void OnReceivedError(ServerCommand command)
		{
			SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			int msgID = parameters.GetInt("idMessage");
			// The text is looked up by appending the id to a locale key: id 12 reads
			// "PopupSystem.ErrorMessage.12"; a missing "idMessage" makes GetInt throw.
			OpenPopup<PopupSystem>(p => p.Init(Locales.GetInstance().Get("PopupSystem.ErrorMessage." + msgID), msgID));
		}

		protected virtual void OnUserVariablesUpdate(ServerCommand command)
		{
			SFSUser user = (SFSUser)command.SmartFoxEvent.Params["user"];
			ArrayList changedVars = (ArrayList)command.SmartFoxEvent.Params["changedVars"];
			// Each changed name is looked up on the user and only variables that still exist reach
			// the hook, so removed variables are skipped.
			if(user != null && changedVars != null) {
				foreach(string aux in changedVars) {
					UserVariable var = user.GetVariable(aux);
					if(var != null) {
						OnUserChangedVariable(var, aux);
					}
				}
			}
		}

		protected virtual void OnUserChangedVariable(UserVariable var, string varName)
		{
		}

		protected virtual void OnRoomVariablesUpdate(ServerCommand command)
		{
			SFSRoom room = (SFSRoom)command.SmartFoxEvent.Params["room"];
			ArrayList changedVars = (ArrayList)command.SmartFoxEvent.Params["changedVars"];
			// Same dispatch as for user variables, applied to room variables.
			if(room != null && changedVars != null) {
				foreach(string aux in changedVars) {
					RoomVariable var = room.GetVariable(aux);
					if(var != null) {
						OnRoomChangedVariable(var, aux);
					}
				}
			}
		}

		protected virtual void OnRoomChangedVariable(RoomVariable var, string varName)
		{
		}
		#endregion
		
		#region GO TO LOBBY
		
		/// <summary>
		/// The logic before travelling. removes all listeners.
		/// </summary>
		private void PreTravelToScene()
		{	
			// Listener removal is deferred to the next OnUpdate, while objects tagged
			// "TransitionManager" are destroyed right away and the current scene type is recorded
			// for the next scene.
			ClearListenersOnNextTick = true;
			GameObject[] list = GameObject.FindGameObjectsWithTag("TransitionManager");
			for(int i = list.Length-1; i >= 0; i--)
			{
				Utils.Destroy(list[i]);
			}
			GameController.GetInstance().PreviousSceneType = GetSceneType();
		}
		
		public virtual void FinishTravelToScene(string sceneName)
		{
			// Fades to black over 2 seconds while loading the level; derived scenes can replace
			// how the load happens.
			Transition.FadeAndLoadLevel(sceneName, 2f, Color.black);
		}
		
		public void TravelToScene(string sceneName)
		{
			// The pre-travel cleanup must come first so stale transition objects are gone before
			// the new fade starts.
			PreTravelToScene();
			FinishTravelToScene(sceneName);
			
		}
		
		/// <summary>
		/// Reloads by travelling to the level that is currently loaded; does nothing when there is
		/// no controller or current scene.
		/// </summary>
		public static void ReloadScene()
		{
			if(GameController.Instance != null && GameController.Instance.CurrentScene != null)
				GameController.Instance.CurrentScene.TravelToScene(Application.loadedLevelName);
		}
		#endregion
		
		#region FACEBOOK FUNCTIONS
		
		public bool CheckFacebookLoginOrError(string localKey = "PopupSystem.FacebookLoginReminder", Action<bool> onAccept = null)
		{
			// The reminder is shown when the player did not log in with Facebook, and the method
			// then returns false. It returns true only for a Facebook login.
			if(GameController.GetInstance().Connection.CurrentLoginType != TalsavikConnection.LoginType.Facebook) {
				// Any reminder already open under the same popup id is closed first so only one
				// reminder shows; onAccept receives the accept flag while the remember flag is
				// ignored.
				ClosePopup<PopupSystem>("FacebookLoginReminer");
				OpenPopup<PopupSystem>(p => p.Init(Locales.GetInstance().Get(localKey), PopupSystem.CustomType.FacebookLoginReminer, null, false, (accept, remember) => {
						if(onAccept != null) {
							onAccept(accept);
						}
					}), null, "FacebookLoginReminer");
				return false;
			}
			return true;
		}
		#endregion
		
		
		/// <summary>
		/// Any failure while reading the status or building the toast is caught and logged with the
		/// parameter dump when the cast succeeded, or "No params" otherwise.
		/// </summary>
		protected virtual void OnReceivedCampaignGrantFastPromo(ServerCommand command)
		{
			BaseEvent e = command.SmartFoxEvent;
			
			SFSObject parameters = null;

            try
            {
				parameters = (SFSObject) e.Params["params"];
				string status = parameters.GetUtfString("status");
				// The status string is appended to the locale key, so each status needs its own
				// "PopupPSPromo.Status." entry.
				ToastManager.FireInfoToast(Locales.GetInstance().Get("PopupSystem.PSPromoTitle"), Locales.GetInstance().Get("PopupPSPromo.Status." + status));	
			}
			catch (Exception ex)
			{
				string sOut = "No params";
				if (parameters != null) {
					sOut = parameters.GetDump();
				}
				Debug.LogWarning(string.Format("Failed to read promo from server.\n Response: {0}\n Error: {1}", sOut, ex.ToString()));
			}
		}

		public void OpenInbox()
		{
			// Only lobby and game scenes open the inbox; closing first makes a repeated call
			// reopen a fresh popup.
			if (IsLobby || IsGame) {
				ClosePopup<PopupInbox>();
				OpenPopup<PopupInbox>();
			}
		}
		
	}
}
