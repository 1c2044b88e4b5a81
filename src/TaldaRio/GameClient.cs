/*
 * Wraps a single SmartFox connection for the game client. It connects and logs in using stored
 * credentials and configuration, builds extension requests, and turns each SmartFox callback into
 * a ServerCommand placed in a shared queue. Update drains that queue every frame, handing each
 * command to the listeners registered under its name; commands nobody listens for stay queued for
 * later frames. Time sync, lobby pings and a lag watchdog keep ServerTime and the connection state
 * current, while room and user variables are read straight from the last joined room. Admin
 * commands are queued under a lock and run on the main thread only for admin players.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Sfs2X.Logging;
using TaldaRio.Extensions;
using PriroVio;

namespace TaldaRio
{
/// <summary>
/// Persistent singleton. Subclasses override the virtual Features* switches, spawn hooks and
/// request methods to fit one game. RegisterServerCommands dereferences GameController.Instance, so
/// that controller must exist before it runs.
/// </summary>
public class GameClient : PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>
{
	/// <summary>
	/// Reason string that PalomasTips sends when asking the server to deduct the tip amount.
	/// </summary>
	public const string DEL_CURRENCY_TIPS = "tipsStewardess";
	public const string GAME_MODES_PROP = "game.gamemodes";
	public const string GAME_CHAT_LOCALE_PROP = "game.chat.locale";
	/// <summary>
	/// PlayerPrefs key. It is set to 1 when the admin menu opens and to 0 when it is closed without
	/// force; forced closes on login or logout leave it unchanged.
	/// </summary>
	public const string ADMIN_MENU_PREF = "adminmenu.wasopen";

	[HideInInspector]
	private TalsavikConfiguration Configuration;
	[HideInInspector]
	private TalsavikCredentials Credentials;

	/// <summary>
	/// Backing flag for EnableAdminMenu. Only OpenAdminMenu sets it true, and CloseAdminMenu clears
	/// it on every call.
	/// </summary>
	private static bool enableAdminMenu;
	/// <summary>
	/// Gates LogSFSEvent and LogExtensionRequest. It also picks DEBUG or WARN when listeners are
	/// attached to a SmartFox instance, so a change reaches that log level only on the next
	/// instance created.
	/// </summary>
	public static bool EnableSFSLog;

	/// <summary>
	/// Game count from the last lobby.pong reply, field "r".
	/// </summary>
	[HideInInspector]
	public int LastGames;
	/// <summary>
	/// Player count from the last lobby.pong reply, field "u".
	/// </summary>
	[HideInInspector]
	public int LastPLayers;
	/// <summary>
	/// Set by RequestExitRoom when notPlaying is false; nothing in this class clears it.
	/// </summary>
	[HideInInspector]
	public bool PendingShowLeaveGameCampaign;

	/// <summary>
	/// Cached result of GameVersionLabel, built once from GameVersion.
	/// </summary>
	private string gameVersionLabel;

	/// <summary>
	/// Server clock in milliseconds. It is set from each lobby.timeserver reply and then advanced
	/// by summed frame deltas in UpdateTime, so between syncs it follows frame timing.
	/// </summary>
	public long ServerTime;
	/// <summary>
	/// Device clock minus TimeOffset, recomputed every frame. It follows the device clock rather
	/// than the summed frame deltas.
	/// </summary>
	public long AdjustedServerTime;
	/// <summary>
	/// Server timestamp from the latest time reply. UpdateTime advances the clocks only while this
	/// is zero or greater, which includes the initial zero.
	/// </summary>
	public long RawServerTime;
	public long RawClientTime;
	/// <summary>
	/// RawClientTime minus RawServerTime in milliseconds; positive when the client clock is ahead.
	/// Example: client 10,000,500 and server 10,000,000 give 500, and TimeOffsetSeconds becomes
	/// 0.5.
	/// </summary>
	public long TimeOffset;
	public float TimeOffsetSeconds;

	/// <summary>
	/// Defaults come from ProjectSettings in OnAwake. OnLogin may overwrite MaxRounds and
	/// MaxPointsRounds from the "ro" array, and MinCoinsGame from "mc".
	/// </summary>
	public int MaxRounds;
	public int MaxPointsRounds;
	/// <summary>
	/// Taken from the login "rls" int array when present; otherwise left as it was.
	/// </summary>
	public int[] LevelRanges;
	/// <summary>
	/// Filled from the login "new" value, and only for a new player.
	/// </summary>
	public int InitialCoins;
	public bool FreePairsGame;
	public bool FreeFastGame;
	public bool FreePrivateGame;
	public bool ShowRatePopup;
	public bool IsNewPlayer;
	public bool dailyBonusShowed;
	/// <summary>
	/// Reset on each login. The first user-variables update about this user sets it and queues a
	/// synthetic UserVariablesInitialized command.
	/// </summary>
	private bool sfsUserVariablesInitialized;

	public FriendsInvited OnFriendsInvited;
	public Inventory PlayerInventory;

	/// <summary>
	/// Replaced by a fresh instance after a failed or lost connection, so other code should not
	/// keep its own reference to it.
	/// </summary>
	protected SmartFox smartfox;
	/// <summary>
	/// Commands built by the SmartFox callbacks and drained in Update. A command with no live
	/// listener stays here until one registers.
	/// </summary>
	private List<ServerCommand> serverCommands;
	/// <summary>
	/// Listeners keyed by command name. Each entry pairs an owner object, used for unregistering,
	/// with its handler.
	/// </summary>
	private Dictionary<string, List<KeyValuePair<object, Action<ServerCommand>>>> serverListeners;
	private GameObject adminMenu;

	public bool showTutorial;
	public long lastCampaignShowSeconds;
	public Dictionary<long, bool> FriendsConnected;

	/// <summary>
	/// Created lazily by StartAdminServer and dropped by StopAdminServer.
	/// </summary>
	private NetAdminServer adminServer;

	public int MinCoinsGame = 5000;
	/// <summary>
	/// Seconds between lag monitor pings, passed to EnableLagMonitor at login. FixedUpdate treats 2
	/// + 2 × this without a pong (12 s with 5) as a lost connection.
	/// </summary>
	public readonly int PingPongInterval = 5;
	/// <summary>
	/// Empty means nothing is cached; GetPlayerName fills it from MySelf.Name.
	/// </summary>
	private string cachedPlayerName = string.Empty;
	/// <summary>
	/// Admin commands waiting to run in Update. Every access happens under a lock on this list.
	/// </summary>
	private List<AdminCommand> deferredAdminCommands = new List<AdminCommand>();
	/// <summary>
	/// One multicast delegate per command type; RegisterAdminCommand combines handlers into it.
	/// </summary>
	private Dictionary<AdminCommandType, OnAdminCommandDelegate> adminCommandListeners = new Dictionary<AdminCommandType, OnAdminCommandDelegate>();

	public IShouter Shouter { get; private set; }

	/// <summary>
	/// Casts the spawned shouter to the game-specific type. The cast throws InvalidCastException
	/// when the type does not match.
	/// </summary>
	public T GetShouter<T>() where T : IShouter
	{
		return (T)Shouter;
	}

	public IAnimationManager AnimManager { get; private set; }

	public T GetAnimManager<T>() where T : IAnimationManager
	{
		return (T)AnimManager;
	}

	/// <summary>
	/// Connection settings read from the object given to SetConfiguration. Before that call they
	/// return an empty string or zero.
	/// </summary>
	public string Host
	{
		get { return Configuration == null ? string.Empty : Configuration.Host; }
	}

	public int Port
	{
		get { return Configuration == null ? 0 : Configuration.Port; }
	}

	public string Zone
	{
		get { return Configuration == null ? string.Empty : Configuration.Zone; }
	}

	public string TalsavikToken
	{
		get { return Credentials == null ? string.Empty : Credentials.TalsavikToken; }
	}

	/// <summary>
	/// Defaults to "0" when no credentials are set.
	/// </summary>
	private string AuthType
	{
		get { return Credentials == null ? "0" : Credentials.AuthType; }
	}

	private string LoginUsername
	{
		get { return Credentials == null ? string.Empty : Credentials.Username; }
	}

	private string LoginPassword
	{
		get { return Credentials == null ? string.Empty : Credentials.Password; }
	}

	public long IdUser
	{
		get { return Credentials == null ? 0L : Credentials.IdUser; }
	}

	public int IdVideoGame
	{
		get { return Credentials == null ? 0 : Credentials.IdVideoGame; }
	}

	public bool ShowPubli
	{
		get { return Credentials != null && Credentials.ShowPubli; }
	}

	/// <summary>
	/// Setting it acts only on a change. True opens the menu, which succeeds only for an admin with
	/// no menu open; false closes it and stores the choice in PlayerPrefs. After setting true for a
	/// non-admin, the getter still returns false.
	/// </summary>
	public static bool EnableAdminMenu
	{
		get { return enableAdminMenu; }
		set
		{
			if (enableAdminMenu != value)
			{
				if (value)
					Instance.OpenAdminMenu();
				else
					Instance.CloseAdminMenu(false);
			}
		}
	}

	/// <summary>
	/// Packs "major.minor.patch" into one int as major × 100000 + minor × 1000 + patch; "2.14.3"
	/// gives 214003. Any string that does not split into exactly three parts gives 1, and int.Parse
	/// throws on a non-numeric part. The packing is unambiguous only while minor is below 100 and
	/// patch below 1000.
	/// </summary>
	public static int VersionFromString(string versionString)
	{
		string[] parts = versionString.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
		return parts.Length != 3 ? 1 : int.Parse(parts[0]) * 100000 + int.Parse(parts[1]) * 1000 + int.Parse(parts[2]);
	}

	public int GameVersion
	{
		get { return ProjectSettings.GetGameVersion(); }
	}

	/// <summary>
	/// Reverse of VersionFromString. For 214003: 214003 / 100000 = 2, 14003 / 1000 = 14, and 214003
	/// % 1000 = 3, giving "2.14.3". The label is cached after the first call.
	/// </summary>
	public string GameVersionLabel
	{
		get
		{
			if (!string.IsNullOrEmpty(gameVersionLabel))
				return gameVersionLabel;

			int version = GameVersion;
			gameVersionLabel = string.Format("{0}.{1}.{2}", version / 100000, version % 100000 / 1000, version % 1000);
			return gameVersionLabel;
		}
	}

	/// <summary>
	/// True once the "chats" room group is subscribed; RequestSubscribeChat asks for that on every
	/// successful connection.
	/// </summary>
	public bool ChatSubscribed
	{
		get { return IsLoggedIn && smartfox.RoomManager.ContainsGroup("chats"); }
	}

	public bool UserVariablesInitialized
	{
		get { return sfsUserVariablesInitialized; }
	}

	public Player Player { get; private set; }

	public float LastPingPongTime { get; private set; }

	public ServerCommand CachedPlayerStatusCommand { get; set; }

	/// <summary>
	/// Set true on connect and resume, and false on failure, retry and loss. FixedUpdate runs its
	/// lag watchdog only while this is true.
	/// </summary>
	public bool IsTheoreticallyConnected { get; private set; }

	/// <summary>
	/// True while the SmartFox socket runs its own reconnection; AbortReconnection requires it.
	/// </summary>
	public bool IsHrcReconnecting
	{
		get { return smartfox != null && smartfox.SocketClient != null && smartfox.SocketClient.IsReconnecting; }
	}

	public bool IsConnected
	{
		get { return smartfox != null && smartfox.IsConnected; }
	}

	public bool IsLoggedIn
	{
		get { return smartfox != null && smartfox.MySelf != null; }
	}

	public bool IsInRoom
	{
		get { return smartfox != null && smartfox.LastJoinedRoom != null; }
	}

	public virtual bool FeaturesWelcomePopup()
	{
		return true;
	}

	public virtual bool FeaturesRatePopup()
	{
		return true;
	}

	protected virtual bool FeaturesLobbyChat()
	{
		return true;
	}

	public virtual bool LobbyHasEnvInfo()
	{
		return true;
	}

	public virtual bool FeaturesLocalizedRooms()
	{
		return false;
	}

	public virtual bool FeaturesGameModes()
	{
		return false;
	}

	protected virtual bool FeaturesTutorial()
	{
		return false;
	}

	public virtual bool FeaturesFriendsConnectionToasts()
	{
		return true;
	}

	protected virtual string GetPreferedRoomLocale()
	{
		return Locales.Instance.LocaleCode;
	}

	/// <summary>
	/// When the global "game.gamemodes" array exists, it replaces the given modes completely. Only
	/// Hashtable entries are kept, so an empty array, or one with no tables, yields an empty
	/// result. Without the array, the caller's modes are returned unchanged.
	/// </summary>
	public virtual PopupCreateGame.GameMode[] InitGameModes(PopupCreateGame.GameMode[] initialGameModes)
	{
		ArrayList modes = GameController.GetGlobalArray(GAME_MODES_PROP);
		if (modes != null)
		{
			List<PopupCreateGame.GameMode> gameModes = new List<PopupCreateGame.GameMode>();
			foreach (object mode in modes)
			{
				Hashtable table = mode as Hashtable;
				if (table != null)
					gameModes.Add(new PopupCreateGame.GameMode(table));
			}
			return gameModes.ToArray();
		}
		return initialGameModes;
	}

	public virtual string InitGameModeText(string modeText)
	{
		return modeText;
	}

	/// <summary>
	/// Spawns the subsystems and copies defaults from ProjectSettings. It creates the Player only
	/// once, so a repeated awake keeps the existing Player and its benefits handler. It then builds
	/// the SmartFox instance and both queues. SmartFox callbacks run only from ProcessEvents in
	/// FixedUpdate, so nothing is queued before serverCommands exists.
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();

		StartupSubsystems();

		ProjectSettings settings = BaseSettings<ProjectSettings>.GetInstance();
		MaxRounds = settings.GameSettings.MaxRounds;
		MaxPointsRounds = settings.GameSettings.MaxPointsRounds;
		MinCoinsGame = settings.GameSettings.MinCoinsGame;

		if (Player == null)
		{
			Player = new Player();
			Player.OnBenefitsUpdated += OnPlayerBenefitsUpdated;
		}

		smartfox = CreateSmartFoxInstance();
		serverCommands = new List<ServerCommand>();
		serverListeners = new Dictionary<string, List<KeyValuePair<object, Action<ServerCommand>>>>();

		// SendLobbyPing runs after 1 second, then every 60 seconds.
		InvokeRepeating("SendLobbyPing", 1f, 60f);
	}

	/// <summary>
	/// Undoes the event hooks set by RegisterServerCommands and OnAwake, and stops the admin
	/// server.
	/// </summary>
	protected override void OnShutdown()
	{
		base.OnShutdown();

		StopAdminServer();

		if (GameController.Instance != null)
		{
			GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
			GameController.Instance.OnLogoutCompleted -= OnLogoutCompleted;
		}

		if (Player != null)
			Player.OnBenefitsUpdated -= OnPlayerBenefitsUpdated;
	}

	/// <summary>
	/// Each frame advances the clocks and then, unless a scene transition is running, delivers
	/// every queued command to all handlers registered under its exact name. An exception in a
	/// handler is logged and stops neither the other handlers nor the other commands. Commands with
	/// at least one live listener are removed after the loop; the rest stay for a later frame, so a
	/// scene that registers late still receives them. Admin commands run last.
	/// </summary>
	private void Update()
	{
		UpdateTime();

		if (Transition.IsTransitioning || serverCommands == null)
			return;

		// Removal happens after the loop because a List cannot be modified while foreach walks it.
		List<ServerCommand> dispatchedCmds = new List<ServerCommand>(serverCommands.Count);

		foreach (ServerCommand command in serverCommands)
		{
			if (serverListeners.ContainsKey(command.Name))
			{
				List<KeyValuePair<object, Action<ServerCommand>>> list = serverListeners[command.Name];
				list.RemoveAll((l) => l.Key == null); // Check if any listener is dead
				if (list.Count > 0)
				{
					foreach (KeyValuePair<object, Action<ServerCommand>> pair in list)
					{
						try
						{
							pair.Value(command);
						}
						catch (Exception e)
						{
							Debug.LogWarning(string.Format("Failed to execute event '{0}'\nError: {1}", command.Name, e.ToString()));
						}
					}
					// Counted as dispatched even if every handler threw.
					dispatchedCmds.Add(command);
				}
			}
		}

		foreach (ServerCommand status in dispatchedCmds)
			serverCommands.Remove(status);

		HandleAdminCommands();
	}

	/// <summary>
	/// Example: at 60 fps, deltaTime of about 0.0167 s adds 16 ms to ServerTime each frame, because
	/// the cast truncates the fraction.
	/// </summary>
	private void UpdateTime()
	{
		if (RawServerTime >= 0)
		{
			ServerTime += (long)(Time.deltaTime * 1000.0f);
			AdjustedServerTime = TimeUtils.CurrentTimeMillis() - TimeOffset;
		}
	}

	/// <summary>
	/// SmartFox events are pumped here, so every callback in the Events region, and every command
	/// it queues, runs on the main thread during FixedUpdate.
	/// </summary>
	private void FixedUpdate()
	{
		if (smartfox != null)
			smartfox.ProcessEvents();

		// The watchdog fires when the lag monitor is running and more than 2 + 2 ×
		// PingPongInterval seconds have passed since the last pong, connect or resume. It hints a
		// lost connection unless the global "game.enable_lag_disconnect" flag is false.
		if (IsTheoreticallyConnected &&
			smartfox.LagMonitor != null && smartfox.LagMonitor.IsRunning &&
			Time.time - LastPingPongTime > 2 + PingPongInterval * 2)
		{
			// If pingpong takes too long (in fixed update, x frame steps) this is the high-resolution backup
			// to make sure we notice we've lost connection.
			if (GameController.GetGlobalFlag("game.enable_lag_disconnect", true))
			{
				GameController.Instance.Connection.HintConnectionLost();
			}

			LastPingPongTime = Time.time; // Don't trigger again immediately
		}
	}

	void OnApplicationPause(bool pauseStatus)
	{
	}

	/// <summary>
	/// Drops every listener this object registered before adding its own again, so calling it on
	/// each scene change does not duplicate handlers. A subclass override that subscribes before
	/// calling this base method loses those subscriptions. The -= before each += keeps exactly one
	/// subscription to the login and logout events.
	/// </summary>
	public virtual void RegisterServerCommands()
	{
		UnregisterServerListener(this);

		SubscribeToServerEvent("lobby.pong", OnReceivedLobbyPong);
		SubscribeToServerEvent("lobby.timeserver", OnReceivedTimeServer);

		SubscribeToServerExtension("lobby.benefits", OnReceivedLobbyBenefits);

		// RegisterAdminCommand unregisters first, so repeated calls keep a single handler.
		RegisterAdminCommand(AdminCommandType.KillConnection, AdminKillConnection);

		GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
		GameController.Instance.OnLoginCompleted += OnLoginCompleted;
		GameController.Instance.OnLogoutCompleted -= OnLogoutCompleted;
		GameController.Instance.OnLogoutCompleted += OnLogoutCompleted;
	}

	protected void SubscribeToServerEvent(string name, Action<ServerCommand> handler)
	{
		RegisterServerListener(this, name, handler);
	}

	/// <summary>
	/// Wraps the handler so it receives the "params" ISFSObject of the extension response instead
	/// of the whole command. A payload that is not an ISFSObject reaches the handler as null.
	/// </summary>
	protected void SubscribeToServerExtension(string name, Action<ISFSObject> handler)
	{
		RegisterServerListener(this, name, (command) => handler(command.SmartFoxEvent.Params["params"] as ISFSObject));
	}

	/// <summary>
	/// Appends without checking for duplicates: registering the same handler twice delivers each
	/// command twice.
	/// </summary>
	public void RegisterServerListener(object listener, string eventName, Action<ServerCommand> handler)
	{
		List<KeyValuePair<object, Action<ServerCommand>>> list;
		if (serverListeners.TryGetValue(eventName, out list))
			list.Add(new KeyValuePair<object, Action<ServerCommand>>(listener, handler));
		else
			serverListeners[eventName] = new List<KeyValuePair<object, Action<ServerCommand>>>() { new KeyValuePair<object, Action<ServerCommand>>(listener, handler) };
	}

	/// <summary>
	/// Removes the listener's handlers under every event name. Empty lists stay in the dictionary,
	/// and Update ignores them because it dispatches only to non-empty lists.
	/// </summary>
	public void UnregisterServerListener(object listener)
	{
		foreach (KeyValuePair<string, List<KeyValuePair<object, Action<ServerCommand>>>> pair in serverListeners)
		{
			List<KeyValuePair<object, Action<ServerCommand>>> list = pair.Value;
			list.RemoveAll((l) => l.Key == listener);
		}
	}

	/// <summary>
	/// Matches event names ignoring case, whereas Update looks commands up by their exact key.
	/// </summary>
	public void UnregisterServerListener(object listener, string eventName)
	{
		foreach (KeyValuePair<string, List<KeyValuePair<object, Action<ServerCommand>>>> pair in serverListeners)
		{
			if (pair.Key.Equals(eventName, StringComparison.InvariantCultureIgnoreCase))
			{
				List<KeyValuePair<object, Action<ServerCommand>>> list = pair.Value;
				list.RemoveAll((l) => l.Key == listener);
			}
		}
	}

	protected override void OnTravelToSceneCompleted(string prevScene, string newScene)
	{
		base.OnTravelToSceneCompleted(prevScene, newScene);
		RegisterServerCommands(); // Re-register server commands for the new scene
	}

	/// <summary>
	/// A forced close keeps the stored admin-menu preference. dailyBonusShowed starts false for
	/// every login.
	/// </summary>
	protected virtual void OnLoginCompleted()
	{
		CloseAdminMenu(true);

		dailyBonusShowed = false;
	}

	protected virtual void OnLogoutCompleted()
	{
		// Forced close here too, so logging out keeps the admin-menu preference for the next
		// session.
		CloseAdminMenu(true);

		dailyBonusShowed = false;

		// Since we're logging out, we'll flush inbox too
		PSPluginController.Instance.InboxController.RemoveAllMessages();
	}

	/// <summary>
	/// Reads players "u", games "r" and a third value "cg" from the pong reply. The scene receives
	/// them in the order games, players, then "cg".
	/// </summary>
	protected virtual void OnReceivedLobbyPong(ServerCommand command)
	{
		BaseEvent evt = command.SmartFoxEvent;
		SFSObject parameters = (SFSObject)evt.Params["params"];

		LastPLayers = parameters.GetInt("u");
		LastGames = parameters.GetInt("r");

		GameController.Instance.CurrentScene.Map((cs) => cs.OnReceivedLobbyPong(LastGames, LastPLayers, parameters.GetInt("cg")));
	}

	protected virtual void OnReceivedLobbyBenefits(ISFSObject obj)
	{
		Player.UpdateBenefits(obj.GetArray("ben", new SFSArray()));
	}

	public virtual void OnGiftsReceived(List<Gift> pendingGifts)
	{
	}

	/// <summary>
	/// Stores the server timestamp "t" and the client receive time of the command, then derives
	/// TimeOffset from the two. UpdateTime is called at once so AdjustedServerTime reflects the new
	/// offset before the next frame. Example: received at 1,000,800 ms with t = 1,000,000 gives an
	/// offset of 800 ms, or 0.8 s.
	/// </summary>
	protected virtual void OnReceivedTimeServer(ServerCommand command)
	{
		BaseEvent evt = command.SmartFoxEvent;
		SFSObject parms = (SFSObject)evt.Params["params"];

		ServerTime = parms.GetLong("t");

		RawServerTime = ServerTime;
		RawClientTime = command.ReceivedTime;
		TimeOffset = RawClientTime - ServerTime;
		TimeOffsetSeconds = TimeOffset / 1000f;

		UpdateTime();

		if (Debug.isDebugBuild)
			DumpServerTime();
	}

	/// <summary>
	/// Absolute client-clock deadline in milliseconds. The turn time is floored first, so 7.9 s
	/// gives now + 7000.
	/// </summary>
	public long GetGoalTime(float turnTimeInSeconds)
	{
		long now = TimeUtils.CurrentTimeMillis();
		var goalTime = now + System.Convert.ToInt64(Mathf.Floor(turnTimeInSeconds)) * 1000;
		return goalTime;
	}

	/// <summary>
	/// Adds the offset in seconds to timeSpan and rounds with Convert.ToInt32, which rounds halves
	/// to even. Example: an offset of 1500 ms and 10 s give 11.5, which becomes 12.
	/// </summary>
	public int GetOffsetedTimeSpanInSeconds(float timeSpan)
	{
		var offsettedTimeSpan = System.Convert.ToInt32(System.TimeSpan.FromMilliseconds(TimeOffset).TotalSeconds + timeSpan);
		return offsettedTimeSpan;
	}

	/// <summary>
	/// Same as GetGoalTime plus TimeOffset. With an 800 ms offset and 7.9 s, the result is now +
	/// 7800.
	/// </summary>
	public long GetOffsetedGoalTime(float turnTimeInSeconds)
	{
		long now = TimeUtils.CurrentTimeMillis();
		var goalTime = now + System.Convert.ToInt64(Mathf.Floor(turnTimeInSeconds)) * 1000 + TimeOffset;
		return goalTime;
	}

	/// <summary>
	/// Logs the stored clocks as dates. It mixes the live client clock with values from the latest
	/// sync, so compare lines with that in mind.
	/// </summary>
	public void DumpServerTime()
	{
		var builder = new StringBuilder();
		builder.Append("TIME");
		var now = TimeUtils.CurrentTimeMillis();
		builder.AppendFormat("\n - Client Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(now).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
		builder.AppendFormat("\n - Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Instance.ServerTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
		builder.AppendFormat("\n - Adjusted Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(now - GameClient.Instance.TimeOffset).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
		builder.AppendFormat("\n - Raw Client Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Instance.RawClientTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
		builder.AppendFormat("\n - Raw Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Instance.RawServerTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
		builder.AppendFormat("\n - Offset secs: {0}", GameClient.Instance.TimeOffsetSeconds);
		Debug.Log(builder.ToString());
	}

	public static GameClient Get()
	{
		return Instance;
	}

	/// <summary>
	/// Precondition: a user is logged in, because MySelf is dereferenced directly.
	/// </summary>
	public int GetPlayerSmartFoxId()
	{
		return smartfox.MySelf.Id;
	}

	public long GetPlayerTalsavikId()
	{
		return IdUser;
	}

	public void ClearPlayerCache()
	{
		cachedPlayerName = string.Empty;
	}

	/// <summary>
	/// Returns the cached login name, or the localized "Generic.Player" text when no user is logged
	/// in. The fallback is not cached, so the real name is picked up once MySelf exists.
	/// ClearPlayerCache forces a re-read.
	/// </summary>
	public string GetPlayerName()
	{
		if (cachedPlayerName == string.Empty && smartfox != null && smartfox.MySelf != null)
		{
			// Cache the player name since we're in the hot path and we have to allocate memory to grab it.
			cachedPlayerName = smartfox.MySelf.Name;
		}

		return cachedPlayerName != string.Empty ? cachedPlayerName : Locales.GetInstance().Get("Generic.Player");
	}

	public bool IsPlayerAdmin()
	{
		return smartfox.MySelf != null && smartfox.MySelf.IsAdmin();
	}

	/// <summary>
	/// Precondition: a room has been joined, because LastJoinedRoom is used directly.
	/// </summary>
	public bool IsPlayerInRoom(int playerId)
	{
		Room room = smartfox.LastJoinedRoom;
		Sfs2X.Entities.User user = room.GetUserById(playerId);
		return user != null;
	}

	public long GetTalsavikId(int playerId)
	{
		Room room = smartfox.LastJoinedRoom;
		SFSUser user = room.GetUserById(playerId) as SFSUser;
		return GetTalsavikId(user);
	}

	public long GetTalsavikId(SFSUser user)
	{
		if (user == null) return 1;

		UserVariable talsavikVariable = user.GetVariable("uc");
		// The Talsavik id is read from index 3 of the "uc" user variable array.
		ISFSArray variablesArray = talsavikVariable.GetSFSArrayValue();
		long talsavikId = variablesArray.GetLong(3);
		return talsavikId;
	}

	/// <summary>
	/// Falls back to the localized generic player name when no room is joined or the id is not in
	/// the room.
	/// </summary>
	public string GetNickname(int playerId)
	{
		Room room = smartfox.LastJoinedRoom;
		SFSUser user = room == null ? null : room.GetUserById(playerId) as SFSUser;
		return user == null ? Locales.GetInstance().Get("Generic.Player") : user.Name;
	}

	public RoomVariable GetRoomVariableByName(string name)
	{
		Room room = smartfox.LastJoinedRoom;
		return room.GetVariable(name); // return null if not exists
	}

	/// <summary>
	/// Reads the "$GS" room variable as a string; returns null when no room is joined or the
	/// variable is absent.
	/// </summary>
	public string GetRoomGameStarted()
	{
		Room room = smartfox.LastJoinedRoom;
		RoomVariable roomState = room == null ? null : room.GetVariable("$GS");
		string state = roomState == null ? null : roomState.GetStringValue();
		return state;
	}

	public int GetMaxPlayersInRoom()
	{
		Room room = smartfox.LastJoinedRoom;
		return room == null ? 0 : room.MaxUsers;
	}

	/// <summary>
	/// The GetRoom* readers below take fields from the "r" object variable of the last joined room,
	/// each with its own default for a missing field.
	/// </summary>
	public bool GetRoomPairs()
	{
		return GetRoomVariables().GetBool("pairs", false);
	}

	public bool GetRoomPrivate()
	{
		return GetRoomVariables().GetBool("private", false);
	}

	public bool GetRoomFast()
	{
		return GetRoomVariables().GetBool("fast", false);
	}

	public int GetRoomRounds()
	{
		return GetRoomVariables().GetInt("ro", 0);
	}

	/// <summary>
	/// A game counts as rounds-based when it has more than one round or a non-zero points target.
	/// </summary>
	public bool IsRoundsGame()
	{
		return GetRoomRounds() > 1 || GetRoomMaxPoints() != 0;
	}

	/// <summary>
	/// Also true when no room has been joined.
	/// </summary>
	public bool IsGameRoom()
	{
		var room = GetLastJoinedRoom();
		return room == null || room.IsGame;
	}

	public int GetRoomMaxPoints()
	{
		return GetRoomVariables().GetInt("mp", 0);
	}

	public long GetRoomBagCoins()
	{
		return GetRoomVariables().GetLong("bal", 0);
	}

	public long GetRoomBetCoins()
	{
		return GetRoomVariables().GetLong("bel", 0);
	}

	public int GetRoomOwner()
	{
		return GetRoomVariables().GetInt("o", -1);
	}

	public string GetRoomLocale()
	{
		return GetRoomVariables().GetString("lang", string.Empty);
	}

	public string GetRoomName()
	{
		return GetRoomVariables().GetString("roomName", string.Empty);
	}

	/// <summary>
	/// Compares this user's SmartFox id with the room owner field "o", which defaults to -1.
	/// </summary>
	public bool IsPlayerRoomOwner()
	{
		return GetPlayerSmartFoxId() == GetRoomOwner();
	}

	public Room GetLastJoinedRoom()
	{
		return smartfox.LastJoinedRoom;
	}

	/// <summary>
	/// Returns the object value of the named room variable, or null when no room is joined or the
	/// variable is absent.
	/// </summary>
	public ISFSObject GetRoomVariables(string name = "r")
	{
		Room lobby = GetLastJoinedRoom();
		RoomVariable variable = lobby != null ? lobby.GetVariable(name) : null;
		return variable != null ? variable.GetSFSObjectValue() : null;
	}

	/// <summary>
	/// Like GetRoomVariables, but only for a game room; returns null while in a lobby.
	/// </summary>
	public ISFSObject GetGameRoomVariables(string name = "r")
	{
		Room room = GetLastJoinedRoom();
		RoomVariable variable = room != null && room.IsGame ? room.GetVariable(name) : null;
		return variable != null ? variable.GetSFSObjectValue() : null;
	}

	/// <summary>
	/// The lobby's "s" array variable, read only when the joined room is not a game room;
	/// GetAvailableHosts parses it.
	/// </summary>
	public ISFSArray GetLobbyRoomVariables(string name = "s")
	{
		Room room = GetLastJoinedRoom();
		RoomVariable variable = room != null && !room.IsGame ? room.GetVariable(name) : null;
		return variable != null ? variable.GetSFSArrayValue() : null;
	}

	public void RequestLobbyUsers()
	{
		SFSObject parameters = SFSObject.NewInstance();
		SendExtensionRequest(CreateExtensionRequest("lobby.listUsers", parameters));
	}

	/// <summary>
	/// Returns the first host whose id matches, or null when none does.
	/// </summary>
	public HostItem FindHostWithId(short id)
	{
		List<HostItem> hosts = GetAvailableHosts(id);
		if (hosts.Count > 0)
		{
			return hosts[0];
		}
		return null;
	}

	public List<HostItem> GetAvailableHosts(short matchingId = -1)
	{
		List<HostItem> hosts = new List<HostItem>();
		ISFSArray rooms = GetLobbyRoomVariables();

		if (rooms != null && rooms.Count > 0)
		{
			string s = Locales.GetInstance().GetRaw("Generic.Room");

			for (int i = 0; i < rooms.Count; i++)
			{
				ISFSArray master = rooms.GetArray(i, null);

				if (master != null)
				{
					short id = master.GetShort(3, -1);

					if (id != -1)
					{
						if (matchingId == -1 || id == matchingId)
						{
							hosts.Add(
								new HostItem(
								   string.Format(s, (i + 1)),
								   master.GetString(1, "0.0.0.0"),
								   master.GetInt(2, 0),
								   id
								));
						}
					}
				}
			}
		}
		return hosts;
	}

	/// <summary>
	/// Runs on the InvokeRepeating schedule from OnAwake. It returns silently when not connected;
	/// otherwise it sends lobby.ping followed by a time request.
	/// </summary>
	public void SendLobbyPing()
	{
		// Don't send if it's not logged in
		if(smartfox == null || !smartfox.IsConnected)
			return;

		SFSObject param1 = SFSObject.NewInstance();
		SendExtensionRequest(CreateExtensionRequest("lobby.ping", param1));

		// Server time ping
		RequestServerTimeUpdate();
	}

	public void RequestServerTimeUpdate()
	{
		if (smartfox != null && smartfox.IsConnected)
		{
			RequestTimeServer();
		}
	}

	public static bool IsSFSLogEnabled()
	{
		return EnableSFSLog;
	}

	/// <summary>
	/// Formats an SFS value for logging: a dump for an ISFSObject, the list helper for an
	/// ArrayList, ToString for anything else, and "INVALID DATA" for null.
	/// </summary>
	public static string SFSParamToString(object param)
	{
		ISFSObject sfsobject = param as ISFSObject;
		if (sfsobject != null)
		{
			return sfsobject.GetDump();
		}

		ArrayList al = param as ArrayList;
		if (al != null)
		{
			return Utils.ArrayListToString(al);
		}

		return param == null ? "INVALID DATA" : param.ToString();
	}

	/// <summary>
	/// The header shows the command name for extension responses and the event type for every other
	/// event.
	/// </summary>
	public static void LogSFSEvent(BaseEvent evt)
	{
		if (IsSFSLogEnabled() && evt != null && evt.Params != null)
		{
			var res = "Select log line to see detailed information";
			foreach (string key in evt.Params.Keys)
			{
				res += string.Format("\n {0}: {1}", key, SFSParamToString(evt.Params[key]));
			}
			Debug.Log(string.Format("SFS DEBUG [<-] [{0}]\n{1}", evt.Type.Equals("extensionResponse") && evt.Params.Contains("cmd") ? evt.Params["cmd"] : evt.Type, res));
		}
	}

	public static void LogExtensionRequest(string extCmd, ISFSObject parameters, Room room, bool? useUDP)
	{
		if (IsSFSLogEnabled() && !string.IsNullOrEmpty(extCmd))
		{
			var res = "Select log line to see detailed information";
			if (room != null) { res += string.Format("\n Room: {0}", SFSParamToString(room)); }
			if (useUDP != null) { res += string.Format("\n UseUDP: {0}", useUDP); }
			if (parameters != null) { res += string.Format("\n Params: {0}", SFSParamToString(parameters)); }
			Debug.Log(string.Format("SFS DEBUG [->] [{0}]\n{1}", extCmd, res));
		}
	}

	/// <summary>
	/// All three overloads log the outgoing request (when SFS logging is on) and build it, but none
	/// of them sends it.
	/// </summary>
	public static ExtensionRequest CreateExtensionRequest(string extCmd, ISFSObject parameters)
	{
		LogExtensionRequest(extCmd, parameters, null, null);

		return new ExtensionRequest(extCmd, parameters);
	}

	public static ExtensionRequest CreateExtensionRequest(string extCmd, ISFSObject parameters, Room room)
	{
		LogExtensionRequest(extCmd, parameters, room, null);

		return new ExtensionRequest(extCmd, parameters, room);
	}

	public static ExtensionRequest CreateExtensionRequest(string extCmd, ISFSObject parameters, Room room, bool useUDP)
	{
		LogExtensionRequest(extCmd, parameters, room, useUDP);

		return new ExtensionRequest(extCmd, parameters, room, useUDP);
	}

	/// <summary>
	/// Listeners are attached before the instance is returned, so every replacement instance
	/// already feeds the command queue.
	/// </summary>
	SmartFox CreateSmartFoxInstance()
	{
		SmartFox instance = null;
		instance = new SmartFox();
		AddEventListeners(instance);

		return instance;
	}

	public string GetSmartfoxVersion()
	{
		if (smartfox != null)
			return smartfox.Version;

		return "---";
	}

	public string GetSmartfoxIP()
	{
		if (smartfox != null)
			return smartfox.CurrentIp;

		return "---";
	}

	public int GetSmartfoxPort()
	{
		if (smartfox != null)
			return smartfox.CurrentPort;

		return 0;
	}

	public string GetSmartfoxZone()
	{
		if (smartfox != null)
			return smartfox.CurrentZone;

		return "---";
	}

	public string GetSmartfoxConnectionMode()
	{
		if (smartfox != null)
			return smartfox.ConnectionMode;

		return "---";
	}

	public bool IsSmartfoxDebug()
	{
		return smartfox != null && smartfox.Debug;
	}

	public void ToggleSmartfoxDebug()
	{
		if (smartfox != null)
			smartfox.Debug = !smartfox.Debug;
	}

	/// <summary>
	/// Central send path. It sends only when both the HTTP client and SmartFox report a connection;
	/// otherwise it logs, hints a lost connection to the controller and returns false. Login,
	/// logout and room-group requests go through it as well.
	/// </summary>
	protected bool SendExtensionRequest(IRequest request)
	{
		if (HTTPClient.Instance.IsConnected && IsConnected)
		{
			smartfox.Send(request);
			return true;
		}
		Debug.LogWarning(":SFS: Not sending request because the SmartFox is not connected: " + request);
		GameController.Instance.Connection.HintConnectionLost();
		return false;
	}

	/// <summary>
	/// Every SmartFox event the client handles is routed here. Each handler below logs its event
	/// and queues a ServerCommand named after it.
	/// </summary>
	void AddEventListeners(SmartFox sfs)
	{
		sfs.AddEventListener(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
		sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
		sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
		sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
		sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
		sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
		sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
		sfs.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
		sfs.AddEventListener(SFSEvent.LOGOUT, OnLogout);
		sfs.AddEventListener(SFSEvent.PING_PONG, OnPingPong);
		sfs.AddEventListener(SFSEvent.SOCKET_ERROR, OnSocketError);
		sfs.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
		sfs.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
		sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
		sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
		sfs.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);
		sfs.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);
		sfs.AddLogListener((IsSFSLogEnabled() ? LogLevel.DEBUG : LogLevel.WARN), OnLogMessage);
	}

	void RemoveEventListeners(SmartFox sfs)
	{
		sfs.RemoveAllEventListeners();
	}

	public void AddServerCommand(ServerCommand command)
	{
		serverCommands.Add(command);
	}

#region Events
	/// <summary>
	/// The command is queued before the branch, so listeners see both outcomes. On success this
	/// marks the connection live, restarts the watchdog clock, notifies the controller and asks to
	/// join the chats group.
	/// </summary>
	void OnConnection(BaseEvent evt)
	{
		LogSFSEvent(evt);

		bool success = (bool)evt.Params["success"];
		ServerCommand cmd = new ServerCommand(SFSEvent.CONNECTION, evt);
		serverCommands.Add(cmd);

		if (success)
		{
			Debug.Log(":SFS: Connection OK");
			IsTheoreticallyConnected = true;
			LastPingPongTime = Time.time;
			GameController.Instance.OnConnection();
			RequestSubscribeChat();
		}
		else
		{
			Debug.Log(":SFS: Connection FAIL: ");

			foreach (DictionaryEntry entry in evt.Params)
			{
				Debug.Log(entry.Key + " = " + entry.Value);
			}

			IsTheoreticallyConnected = false;
			// The next Connect call uses this new instance.
			smartfox = CreateSmartFoxInstance();
		}
	}

	void OnAdminMessage(BaseEvent evt)
	{
		LogSFSEvent(evt);

		ServerCommand cmd = new ServerCommand(SFSEvent.ADMIN_MESSAGE, evt);
		serverCommands.Add(cmd);
	}

	void OnConnectionRetry(BaseEvent evt)
	{
		LogSFSEvent(evt);

		Debug.Log(":SFS: Connection RETRY");
		IsTheoreticallyConnected = false;
		ServerCommand cmd = new ServerCommand(SFSEvent.CONNECTION_RETRY, evt);
		serverCommands.Add(cmd);
	}

	void OnConnectionResume(BaseEvent evt)
	{
		LogSFSEvent(evt);

		Debug.Log(":SFS: Connection RESUME");
		IsTheoreticallyConnected = true;
		LastPingPongTime = Time.time;
		ServerCommand cmd = new ServerCommand(SFSEvent.CONNECTION_RESUME, evt);
		serverCommands.Add(cmd);
	}

	/// <summary>
	/// Detaches the old instance's listeners and replaces the instance before notifying the
	/// controller, so any reconnect started from that call uses the fresh instance. The command is
	/// queued afterwards.
	/// </summary>
	void OnConnectionLost(BaseEvent evt)
	{
		LogSFSEvent(evt);

		RemoveEventListeners(smartfox);
		IsTheoreticallyConnected = false;
		smartfox = CreateSmartFoxInstance();
		GameController.Instance.OnConnectionLost();

		string reason = evt.Params["reason"] as string;
		ServerCommand cmd = new ServerCommand(SFSEvent.CONNECTION_LOST, evt);
		serverCommands.Add(cmd);
		Debug.Log(":SFS: Connection LOST: " + reason);
	}

	/// <summary>
	/// Applies optional login data field by field, each only when present. The exceptions are
	/// Birthday and Gender, which fall back to a default date and Unknown, and IsNewPlayer, which
	/// is recomputed on every login.
	/// </summary>
	void OnLogin(BaseEvent evt)
	{
		LogSFSEvent(evt);

		Debug.Log(":SFS: Login OK");
		sfsUserVariablesInitialized = false;

		if (evt.Params.Contains("data"))
		{
			SFSObject parms = evt.Params["data"] as SFSObject;
			if (parms != null)
			{
				// "ro" == rounds
				if (parms.ContainsKey("ro"))
				{
					// Needs at least four entries: for [a, 8, c, 120], MaxRounds becomes 8 and
					// MaxPointsRounds 120. Shorter arrays leave both unchanged.
					var rounds = parms.GetIntArray("ro", null) ?? new int[0];
					if (rounds.Length >= 4)
					{
						MaxRounds = rounds[1];
						MaxPointsRounds = rounds[3];
					}
				}

				// "b" == birthday
				if (parms.ContainsKey("b"))
				{
					// "b" is in milliseconds. Multiplying by 10000 converts it to DateTime ticks,
					// and the constant is a fixed tick offset added before the date is built.
					var longTimeSpan = (parms.GetLong("b") * 10000) + 621355968000000000;
					Player.Birthday = new DateTime(longTimeSpan);
				}
				else
				{
					Player.Birthday = new DateTime();
				}

				if (parms.ContainsKey("g"))
				{
					Player.Gender = ((Player.GenderType) parms.GetByte("g"));
				}
				else
				{
					Player.Gender = Player.GenderType.Unknown;
				}

				if (parms.ContainsKey("mc"))
				{
					MinCoinsGame = parms.GetInt("mc");
				}

				if (parms.ContainsKey("rls"))
				{
					LevelRanges = parms.GetIntArray("rls");
				}

				if (parms.ContainsKey("valid"))
				{
					Player.AccountValidated = parms.GetBool("valid");
				}

				// The presence of "new" marks a new player. Its int value is the initial coin
				// count, and the tutorial is shown only if the subclass enables it.
				IsNewPlayer = parms.ContainsKey("new");
				if (IsNewPlayer)
				{
					showTutorial = FeaturesTutorial();
					InitialCoins = parms.GetInt("new");
				}

				if (parms.ContainsKey("freePairsGame"))
					FreePairsGame = parms.GetBool("freePairsGame");

				if (parms.ContainsKey("freeFastGame"))
					FreeFastGame = parms.GetBool("freeFastGame");

				if (parms.ContainsKey("freePrivateGame"))
					FreePrivateGame = parms.GetBool("freePrivateGame");
			}
		}

		// Starting the lag monitor here makes OnPingPong refresh LastPingPongTime, which the
		// FixedUpdate watchdog checks.
		smartfox.EnableLagMonitor(true, PingPongInterval, 10);

		ServerCommand cmd = new ServerCommand(SFSEvent.LOGIN, evt);
		serverCommands.Add(cmd);
	}

	void OnLoginError(BaseEvent evt)
	{
		LogSFSEvent(evt);

		// Both casts expect the event to carry a string message and a short code.
		string message = (string)evt.Params["errorMessage"];
		short code = (short)evt.Params["errorCode"];
		Debug.Log(":SFS: Login ERROR " + code + ": " + message);

		ServerCommand cmd = new ServerCommand(SFSEvent.LOGIN_ERROR, evt);
		serverCommands.Add(cmd);
	}

	void OnLogout(BaseEvent evt)
	{
		LogSFSEvent(evt);

		ServerCommand cmd = new ServerCommand(SFSEvent.LOGOUT, evt);
		serverCommands.Add(cmd);

		Player.UserVariables.EmptyUser(0);
	}

	/// <summary>
	/// Queues extension responses under their command name, except that any reply with error set to
	/// true is renamed "error", so listeners for the original name never see failures.
	/// User-variable replies for this user update Player, and store item replies are cached, before
	/// queuing, so both are current before any listener runs.
	/// </summary>
	void OnExtensionResponse(BaseEvent evt)
	{
		LogSFSEvent(evt);

		string cmd = (string)evt.Params["cmd"];
		if (cmd != null)
		{
			SFSObject values = evt.Params["params"] as SFSObject;
			if (values.GetBool("error", false))
			{
				cmd = "error";
			}

			ServerCommand command = new ServerCommand(cmd, evt);

			if (command.Name.Equals("lobby.userVariables"))
			{
				long talsavikId = values.GetLong("id");

				if (GetPlayerTalsavikId() == talsavikId)
				{
					Player.UpdateUserVariables(command);
				}
			}

			if (command.Name == "store.itemsByEquipmentType")
			{
				CacheItemsByEquipmentType(command);
			}

			serverCommands.Add(command);
		}
	}

	/// <summary>
	/// Refreshes the watchdog timestamp on each lag monitor pong.
	/// </summary>
	void OnPingPong(BaseEvent evt)
	{
		LogSFSEvent(evt);

		LastPingPongTime = Time.time;

		ServerCommand cmd = new ServerCommand(SFSEvent.PING_PONG, evt);
		serverCommands.Add(cmd);
	}

	private void OnSocketError(BaseEvent evt)
	{
		LogSFSEvent(evt);

		string message = (string)evt.Params["errorMessage"];
		Debug.Log(":SFS: Socket error: " + message);

		ServerCommand nextCommand = new ServerCommand(SFSEvent.SOCKET_ERROR, evt);
		serverCommands.Add(nextCommand);
	}

	/// <summary>
	/// Log listener for SmartFox's own messages; it queues nothing.
	/// </summary>
	void OnLogMessage(BaseEvent evt)
	{
		LogSFSEvent(evt);

		string message = (string)evt.Params["message"];
		Debug.Log("[SFS DEBUG] " + message);
	}

	void OnRoomJoin(BaseEvent evt)
	{
		LogSFSEvent(evt);

		ServerCommand cmd = new ServerCommand(SFSEvent.ROOM_JOIN, evt);
		serverCommands.Add(cmd);
	}

	void OnRoomJoinError(BaseEvent evt)
	{
		LogSFSEvent(evt);

		string message = (string)evt.Params["errorMessage"];
		short code = (short)evt.Params["errorCode"];
		DebugUtils.Log("on room join error " + code + ": " + message);

		ServerCommand cmd = new ServerCommand(SFSEvent.ROOM_JOIN_ERROR, evt);
		serverCommands.Add(cmd);
	}

	void OnUserEnterRoom(BaseEvent evt)
	{
		LogSFSEvent(evt);

		ServerCommand cmd = new ServerCommand(SFSEvent.USER_ENTER_ROOM, evt);
		serverCommands.Add(cmd);
	}

	void OnUserExitRoom(BaseEvent evt)
	{
		LogSFSEvent(evt);

		ServerCommand cmd = new ServerCommand(SFSEvent.USER_EXIT_ROOM, evt);
		serverCommands.Add(cmd);
	}

	/// <summary>
	/// Queued for listeners first. Then, for this user only, the first update since login queues a
	/// synthetic command whose event is null, so its listeners must not read SmartFoxEvent.
	/// "changedVars" names the variables Player refreshes.
	/// </summary>
	void OnUserVariablesUpdate(BaseEvent evt)
	{
		LogSFSEvent(evt);

		ServerCommand cmd = new ServerCommand(SFSEvent.USER_VARIABLES_UPDATE, evt);
		serverCommands.Add(cmd);

		SFSUser user = evt.Params.Contains("user") ? evt.Params["user"] as SFSUser : null;

		if (user != null && user.IsItMe)
		{
			if (!sfsUserVariablesInitialized)
			{
				sfsUserVariablesInitialized = true;
				serverCommands.Add(new ServerCommand("UserVariablesInitialized", null));
			}

			if (Player != null && evt.Params.Contains("changedVars"))
			{
				Player.UpdateUserVariables(user, ((ArrayList) evt.Params["changedVars"]).To<string>());
			}
		}
	}

	void OnRoomVariablesUpdate(BaseEvent evt)
	{
		LogSFSEvent(evt);

		ServerCommand cmd = new ServerCommand(SFSEvent.ROOM_VARIABLES_UPDATE, evt);
		serverCommands.Add(cmd);
	}
#endregion

	/// <summary>
	/// SendLogin reads these credentials directly, so they must be set before logging in.
	/// </summary>
	public void SetCredentials(TalsavikCredentials credentials)
	{
		Credentials = credentials;
	}

	public void SetConfiguration(TalsavikConfiguration configuration)
	{
		Configuration = configuration;
	}

	/// <summary>
	/// Uses Host and Port from the configuration. Without one, it connects to an empty host on port
	/// 0.
	/// </summary>
	public void Connect()
	{
		Debug.Log(":SFS: CONNECT " + Host + ":" + Port);
		if (smartfox != null)
		{
			smartfox.Connect(Host, Port);
		}
		else
		{
			Debug.LogWarning("Can not Connect: NO SFS INSTANCE!");
		}
	}

	/// <summary>
	/// Logs in with the stored credentials and zone.
	/// </summary>
	public bool SendLogin()
	{
		return SendLogin(LoginUsername, LoginPassword, Zone);
	}

	/// <summary>
	/// Login parameters are the locale, environment, auth type, optional advertising id, device
	/// type, game version, and optional affiliate and promo values. The password goes to LogSecret
	/// as a separate argument rather than into the formatted message.
	/// </summary>
	private bool SendLogin(string username, string password, string zone)
	{
		SFSObject param1 = SFSObject.NewInstance();

		param1.PutUtfString("locale", Locales.GetInstance().LocaleCode);
		param1.PutUtfString("environment", Credentials.Environment );
		param1.PutUtfString("authType", Credentials.AuthType );

		var advertisingId = GameController.Instance.FindAdvertisingId();

		if (!string.IsNullOrEmpty(advertisingId))
		{
			param1.PutUtfString("advertisingIdentifier", advertisingId);
		}

		param1.PutInt("deviceType", GameController.Instance.DeviceType);
		param1.PutInt("deviceGameVersion", GameVersion);

		BaseAuthentication.ExtraParams.Affiliate.Map(
		   affiliate => param1.PutUtfString("psAffiliate", affiliate)
		);

		BaseAuthentication.ExtraParams.Promo.Map(
		   promo => param1.PutUtfString("psPromo", promo)
		);

		BaseAuthentication.LogSecret(string.Format("sending login request... username:{0} zone:{1} params:{2} password:", username, zone, param1.GetDump()), password);

		return SendExtensionRequest(new LoginRequest(username, password, zone, param1));
	}

	public bool SendLogout()
	{
		Debug.Log(":SFS: LOGOUT");
		return SendExtensionRequest(new LogoutRequest());
	}

	public void Disconnect()
	{
		Debug.Log(":SFS: DISCONNECT");
		if (smartfox != null)
		{
			smartfox.Disconnect();
		}
		else
		{
			Debug.LogWarning(":SFS: Can not Disconnect: NO SFS INSTANCE!");
		}
	}

	/// <summary>
	/// Valid only during SmartFox's own reconnection; otherwise it logs an error.
	/// </summary>
	public void AbortReconnection()
	{
		if (IsHrcReconnecting)
		{
			smartfox.SocketClient.StopReconnection();
		}
		else
		{
			Debug.LogError(":SFS: Can not AbortReconnection: NOT RECONNECTING!");
		}
	}

	void KillConnection()
	{
		if (smartfox != null)
		{
			smartfox.KillConnection();
		}
		else
		{
			Debug.LogWarning(":SFS: Can not KillConnection: NO SFS INSTANCE!");
		}
	}

	public virtual bool RequestClientReady()
	{
		SFSObject param1 = SFSObject.NewInstance();
		return SendExtensionRequest(CreateExtensionRequest("lobby.clientready", param1));
	}

	/// <summary>
	/// Optional settings are sent only when given. Rounds uses MaxRounds, which login may have
	/// overwritten; pairs and fast are left out when null. "lang" is sent only when the subclass
	/// enables localized rooms.
	/// </summary>
	public virtual void RequestNewRoom(int numPlayers, long coins, bool privateGame, bool roundsGame, bool? pairsGame, bool? fastGame, string[] invitees, string gameMode = null)
	{
		SFSObject param1 = SFSObject.NewInstance();
		param1.PutInt("numUsers", numPlayers);
		param1.PutLong("coinsl", coins);
		param1.PutBool("private", privateGame);
		param1.PutBool("guest", true);
		param1.PutUtfStringArray("invitees", invitees);
		if (roundsGame)
			param1.PutInt("rounds", MaxRounds);
		if (pairsGame != null)
			param1.PutBool("pairs", pairsGame.Value);
		if (fastGame != null)
			param1.PutBool("fast", fastGame.Value);
		if (gameMode != null)
			param1.PutUtfString("gameMode", gameMode);
		if (FeaturesLocalizedRooms())
			param1.PutUtfString("lang", GetPreferedRoomLocale());
		SendExtensionRequest(CreateExtensionRequest("room.new", param1));
	}

	public virtual void RequestCreateGame()
	{
		var lobbyScene = GameController.GetCurrentScene() as LobbyScene;

		if (lobbyScene != null)
		{
			lobbyScene.OpenPopupCreateGame();
		}
	}

	/// <summary>
	/// The loading popup opens only in the lobby scene, but the room.play request is sent from any
	/// scene. An empty preferedMode sends no gameMode.
	/// </summary>
	public virtual void RequestPlayNow(string preferedMode = "")
	{
		var lobbyScene = GameController.GetCurrentScene() as LobbyScene;

		if (lobbyScene != null)
		{
			lobbyScene.OpenPopup<PopupLoading>((p) =>
			{
				p.SetText(Locales.GetInstance().Get("PopupLoading.creatingGame"), string.Empty);
			}, null, "PopupCreatingGame");
		}

		SFSObject param1 = SFSObject.NewInstance();

		if (!preferedMode.Equals(string.Empty))
			param1.PutUtfString("gameMode", preferedMode);

		if (FeaturesLocalizedRooms())
			param1.PutUtfString("lang", GetPreferedRoomLocale());

		param1.PutBool("guest", true);
		SendExtensionRequest(CreateExtensionRequest("room.play", param1));
	}

	public void RequestRepeat()
	{
		SFSObject param1 = SFSObject.NewInstance();
		SendExtensionRequest(CreateExtensionRequest("room.repeat", param1));
	}

	public void RequestUserVariables(long talsavikId, string z)
	{
		SFSObject param1 = SFSObject.NewInstance();
		param1.PutLong("id", talsavikId);
		if (z != null)
			param1.PutUtfString("z", z);
		SendExtensionRequest(CreateExtensionRequest("lobby.userVariables", param1));
	}

	public void RequestUserProfile(long talsavikId, string z = null)
	{
		SFSObject param1 = SFSObject.NewInstance();
		param1.PutLong("id", talsavikId);
		if (z != null)
			param1.PutUtfString("z", z);
		SendExtensionRequest(CreateExtensionRequest("lobby.profile", param1));
	}

	public void RequestBasicVariables(long talsavikId, string z = null)
	{
		SFSObject param1 = SFSObject.NewInstance();
		param1.PutLong("id", talsavikId);
		if (!string.IsNullOrEmpty(z))
			param1.PutUtfString("z", z);
		SendExtensionRequest(CreateExtensionRequest("lobby.basicVariables", param1));
	}

	public void RequestDailyBonus()
	{
		SFSObject param1 = SFSObject.NewInstance();
		SendExtensionRequest(CreateExtensionRequest("lobby.dailybonus", param1));
	}

	public void CollectDailyBonus()
	{
		var param1 = SFSObject.NewInstance();
		SendExtensionRequest(CreateExtensionRequest("lobby.collectbonus", param1));
	}

	public void RequestRanges()
	{
		SFSObject param1 = SFSObject.NewInstance();
		SendExtensionRequest(CreateExtensionRequest("lobby.listRanges", param1));
	}

	public void RequestLobbyListFriends()
	{
		FriendListManager.Instance.InitFriendList();
	}

	/// <summary>
	/// Leaving while still playing sets PendingShowLeaveGameCampaign before the room.lobby request
	/// goes out.
	/// </summary>
	public void RequestExitRoom(bool notPlaying)
	{
		if (!notPlaying)
			PendingShowLeaveGameCampaign = true;

		SFSObject param1 = SFSObject.NewInstance();
		param1.PutBool("notPlaying", notPlaying);

		Debug.Log(Time.realtimeSinceStartup + " ; RequestExitRoom notPlaying?" + notPlaying);

		SendExtensionRequest(CreateExtensionRequest("room.lobby", param1));
	}

	public void RequestManualAbsent(bool absent)
	{
		SFSObject param1 = SFSObject.NewInstance();
		param1.PutBool("manualAbsent", absent);
		SendExtensionRequest(CreateExtensionRequest("game.manualAbsent", param1, GetLastJoinedRoom()));
	}


	public void RequestInviteResponse(string inviter, bool response)
	{
		SFSObject param1 = SFSObject.NewInstance();
		param1.PutUtfString("inviter", inviter);
		param1.PutBool("response", response);
		SendExtensionRequest(CreateExtensionRequest("room.inviteresponse", param1));
	}

	public void RequestHaveRewardAction(string actionName, int usages)
	{
		SFSObject param1 = SFSObject.NewInstance();
		param1.PutUtfString("d", actionName);
		param1.PutInt("u", usages);
		SendExtensionRequest(CreateExtensionRequest("lobby.haveRewardAction", param1));
	}


	public void RequestInvite(string invitee)
	{
		SFSObject param1 = SFSObject.NewInstance();
		param1.PutUtfStringArray("invitees", new string[] {invitee});
		if (FeaturesLocalizedRooms())
			param1.PutUtfString("lang", GetPreferedRoomLocale());
		SendExtensionRequest(CreateExtensionRequest("room.invite", param1));
	}

	public void RequestSubscribeChat()
	{
		RequestSubscribeGroup("chats");
	}

	public void RequestUnsubscribeChat()
	{
		RequestUnsubscribeGroup("chats");
	}

	public void RequestSubscribeGroup(string group)
	{
		SendExtensionRequest(new SubscribeRoomGroupRequest(group));
	}

	public void RequestUnsubscribeGroup(string group)
	{
		SendExtensionRequest(new UnsubscribeRoomGroupRequest(group));
	}

	public void RequestResendValidationMail()
	{
		SFSObject param1 = SFSObject.NewInstance();
		SendExtensionRequest(CreateExtensionRequest("lobby.resendValidationMail", param1));
	}

	/// <summary>
	/// For an unvalidated account, this shows a prompt offering to resend the validation mail and
	/// sends nothing. A positive toID adds the recipient id; zero or less sends no id.
	/// </summary>
	public void SendChatMessage(string message, long toID = 0)
	{
		if (!Player.AccountValidated)
		{
			Scene scene = GameController.Instance.CurrentScene;
			scene.ShowMessage(Locales.Instance.Get("PopupError.ValidateMail"), null, (accept) =>
			{
				if (accept)
					RequestResendValidationMail();
			});

			return;
		}
		SFSObject parms = new SFSObject();
		parms.PutUtfString("m", message);
		parms.PutUtfString("l", LocaleCodes.LocaleCodeChat(Locales.Instance.LocaleCode));
		if (toID > 0)
			parms.PutLong("id", toID);
		SendExtensionRequest(CreateExtensionRequest("lobby.message", parms));
	}

	public void RequestCampaignList()
	{
		SFSObject parms = SFSObject.NewInstance();
		SendExtensionRequest(CreateExtensionRequest("campaign.list", parms));
	}

	public void RequestCampaignShowed(bool close, int id)
	{
		SFSObject parms = SFSObject.NewInstance();
		parms.PutBool("a", close);
		parms.PutInt("ad", id);
		SendExtensionRequest(CreateExtensionRequest("campaign.showed", parms));
	}

	public void RequestTimeServer()
	{
		SFSObject param = SFSObject.NewInstance();
		SendExtensionRequest(CreateExtensionRequest("lobby.timeserver", param));
	}

	public void RequestPrivateGameItem()
	{
		RequestItemsByEquipmentType("lobby.private.game", string.Empty);
	}

	public void RequestPairsGameItem()
	{
		RequestItemsByEquipmentType("lobby.pair.game", string.Empty);
	}

	public void RequestFastGameItem()
	{
		RequestItemsByEquipmentType("lobby.fast.game", string.Empty);
	}

	public void RequestItemsByEquipmentType(string et, string zone = "")
	{
		SFSObject param = SFSObject.NewInstance();
		param.PutUtfString("et", et);
		param.PutUtfString("zone", zone);
		SendExtensionRequest(CreateExtensionRequest("store.itemsByEquipmentType", param));
	}

	/// <summary>
	/// Stores the reply's item list under its "et" value, replacing any earlier entry. A missing
	/// items array stores an empty list, and a missing "et" uses the empty string as the key.
	/// </summary>
	void CacheItemsByEquipmentType(ServerCommand cmd)
	{
		(cmd.SmartFoxEvent.Params["params"] as ISFSObject).Map((parms) =>
		{
			var equipmentType = parms.GetString("et", string.Empty);
			var itemsArray = parms.GetArray("items", null);
			var itemsList = itemsArray != null ? SFSObjectWrapper<Item>.CreateFromArray(itemsArray) : new List<Item>();
			ItemsByEquipmentType[equipmentType] = itemsList;
		});
	}

	/// <summary>
	/// True only for a cached, non-empty list.
	/// </summary>
	public bool HasItemsByEquipmentType(string equipmentType)
	{
		return ItemsByEquipmentType.ContainsKey(equipmentType) && ItemsByEquipmentType[equipmentType] != null && ItemsByEquipmentType[equipmentType].Count > 0;
	}

	public void RequestInventory(ItemScope scope, string equipmentType, int requestId)
	{
		SFSObject param1 = SFSObject.NewInstance();
		param1.PutInt("s", Item.ToInt((scope)));
		param1.PutBool("t", false);
		param1.PutInt("c", requestId);
		if (equipmentType != null)
			param1.PutUtfString("et", equipmentType);
		SendExtensionRequest(CreateExtensionRequest("store.inventory", param1));
	}

	/// <summary>
	/// Only positive values are sent. This calls smartfox.Send directly instead of going through
	/// SendExtensionRequest and its connection check.
	/// </summary>
	public void RequestOpenInventory(int equipmentTypeInventory = -1, int firstResult = -1, int maxResults = -1)
	{
		SFSObject param1 = SFSObject.NewInstance();
		if (equipmentTypeInventory > 0)
			param1.PutInt("equipmentTypeInventory", equipmentTypeInventory);
		if (firstResult > 0)
			param1.PutInt("firstResult", firstResult);
		if (maxResults > 0)
			param1.PutInt("maxResults", maxResults);
		smartfox.Send(CreateExtensionRequest("store.openInventory", param1));
	}

	public void RequestAchievementList(long talsavikId)
	{
		SFSObject param1 = SFSObject.NewInstance();
		param1.PutLong("id", talsavikId);
		SendExtensionRequest(CreateExtensionRequest("lobby.achievedAchievements", param1));
	}

	public void RequestCurrencyPacks(CurrencyType currency)
	{
		RequestCurrencyPacks((int)currency);
	}

	/// <summary>
	/// Every call asks for packs with payment method "PLAYSTORE".
	/// </summary>
	public void RequestCurrencyPacks(int currency)
	{
		SFSObject param = SFSObject.NewInstance();
		param.PutUtfString("pm", "PLAYSTORE");
		param.PutInt("ct", currency);
		SendExtensionRequest(CreateExtensionRequest("currency.packs", param));
	}

	public void RequestStoreBuy(Item item, CurrencyType currency)
	{
		SFSObject param = SFSObject.NewInstance();
		param.PutInt("id", item.Id);
		param.PutInt("type", CurrencyTypeConv.ToInt(currency));
		SendExtensionRequest(CreateExtensionRequest("store.buy", param, null));
	}

	public void RequestStoreBuy(int id, CurrencyType currency)
	{
		SFSObject param = SFSObject.NewInstance();
		param.PutInt("id", id);
		param.PutInt("type", CurrencyTypeConv.ToInt(currency));
		SendExtensionRequest(CreateExtensionRequest("store.buy", param, null));
	}

	public void RequestStoreUse(long id, int value = 0)
	{
		SFSObject param = SFSObject.NewInstance();
		param.PutLong("id", id);
		param.PutInt("c", value);
		SendExtensionRequest(CreateExtensionRequest("store.use", param, null));
	}

	public void RequestStoreGifts()
	{
		SFSObject param = SFSObject.NewInstance();
		SendExtensionRequest(CreateExtensionRequest("store.gifts", param));
	}

	public void RequestAcceptGift(int giftID, bool accept)
	{
		SFSObject param = SFSObject.NewInstance();
		param.PutInt("g", giftID);
		param.PutBool("a", accept);
		SendExtensionRequest(CreateExtensionRequest("store.actionGift", param));
	}

	public void RequestTimeTurnEnd()
	{
		SFSObject param = SFSObject.NewInstance();
		SendExtensionRequest(CreateExtensionRequest("timeTurnEnd", param, GetLastJoinedRoom()));
	}

	public void RequestRanking()
	{
		SFSObject param = SFSObject.NewInstance();
		param.PutShort("prev", (short)0);
		param.PutBool("total", false);
		SendExtensionRequest(CreateExtensionRequest("ranking.ranking", param));
	}

	public void RequestGameStart()
	{
		SFSObject param = SFSObject.NewInstance();
		SendExtensionRequest(CreateExtensionRequest("game.start", param, GetLastJoinedRoom()));
	}

	public void RequestGameConfirm(bool confirm)
	{
		SFSObject param = SFSObject.NewInstance();
		param.PutBool("confirm", confirm);
		SendExtensionRequest(CreateExtensionRequest("game.confirm", param, GetLastJoinedRoom()));
	}

	public void RequestGuestRoom(string name, string password)
	{
		SFSObject param1 = SFSObject.NewInstance();

		param1.PutUtfString("roomName", name);
		if (!string.IsNullOrEmpty(password))
			param1.PutUtfString("password", password);

		SendExtensionRequest(CreateExtensionRequest("room.guest", param1));

	}

	public void RequestLobbyAction(string action, int n, int idBen = -1)
	{
		SFSObject param = SFSObject.NewInstance();
		param.PutUtfString("d", action);
		param.PutInt("u", n);

		if (idBen > -1)
		{
			param.PutInt("idBenefit", idBen);
		}

		SendExtensionRequest(CreateExtensionRequest("lobby.action", param));
	}

	public void RequestGrantFastPromo(string uid)
	{
		SFSObject param = SFSObject.NewInstance();
		param.PutUtfString("promo", uid);
		SendExtensionRequest(CreateExtensionRequest("campaign.grantFastPromo", param));
	}

	public void RequestDoubleOrNothingStatus()
	{
		SFSObject param = SFSObject.NewInstance();
		SendExtensionRequest(CreateExtensionRequest("doubleOrNothing.status", param, GetLastJoinedRoom()));
	}

	public void RequestDoubleOrNothingExecute(bool accept, int attempts = 1)
	{
		SFSObject param = SFSObject.NewInstance();
		param.PutBool("play", accept);
		param.PutInt("attempts", attempts);
		SendExtensionRequest(CreateExtensionRequest("doubleOrNothing.execute", param, GetLastJoinedRoom()));
	}

	public void RequestDeleteCurrency(string reason, long tip, CurrencyType currency)
	{
		SFSObject param = SFSObject.NewInstance();
		param.PutUtfString("reason", reason);
		param.PutLong("amount", tip);
		param.PutInt("currencyType", (int)currency);
		SendExtensionRequest(CreateExtensionRequest("lobby.deleteCurrency", param));
	}

	public void SendLobbyReport(string userMessage, string chatText)
	{
		SFSObject param = SFSObject.NewInstance();
		param.PutUtfString("m", userMessage);
		param.PutUtfString("h", chatText);
		SendExtensionRequest(CreateExtensionRequest("lobby.report", param));
	}

	public void RequestChangeNickName(string newNick, bool test = false)
	{
		SFSObject param = SFSObject.NewInstance();
		param.PutUtfString("nickname", newNick);
		param.PutBool("test", test);
		SendExtensionRequest(CreateExtensionRequest("lobby.changeNickname", param));
	}

	/// <summary>
	/// Deducts the tip when the player can afford it; otherwise asks for packs of the tip currency.
	/// </summary>
	public void PalomasTips()
	{
		var tipCurrency = GetPalomasTipCurrency();
		long tipPrice = GetPalomasTipPrice();

		if (Player.UserVariables.HasEnoughCurrency(tipCurrency, tipPrice))
		{
			RequestDeleteCurrency(DEL_CURRENCY_TIPS, GetPalomasTipPrice(), GetPalomasTipCurrency());
		}
		else
		{
			RequestCurrencyPacks(tipCurrency);
		}
	}

	/// <summary>
	/// Picks a price from the "game.palomastips" amount list using the player's test index for that
	/// list's length. With no config the price is 900; a config without "amount" uses the list
	/// [900].
	/// </summary>
	public int GetPalomasTipPrice()
	{
		var settings = GameController.GetGlobalDict("game.palomastips");
		if (settings != null)
		{
			var list = settings.GetList<int>("amount", new List<int>() {900});
			return list[Player.UserVariables.GetTestANIndex(list.Count)];
		}
		return 900;
	}

	/// <summary>
	/// Same selection as GetPalomasTipPrice over the "currency" list. It defaults to Coins, and a
	/// config without the list uses [0].
	/// </summary>
	public CurrencyType GetPalomasTipCurrency()
	{
		var settings = GameController.GetGlobalDict("game.palomastips");
		if (settings != null)
		{
			var list = settings.GetList<int>("currency", new List<int>() {0}).ToEnumList<CurrencyType>();
			return list[Player.UserVariables.GetTestANIndex(list.Count)];
		}
		return CurrencyType.Coins;
	}

	public Benefit FindBenefit(string description)
	{
		return Player == null ? null : Player.FindBenefit(description);
	}

	public Benefit FindBenefit(Benefit.BenefitDesc description)
	{
		return Player == null ? null : Player.FindBenefit(description);
	}

	public bool HasBenefit(string description)
	{
		return Player != null && Player.HasBenefit(description);
	}

	public bool HasBenefit(Benefit.BenefitDesc description)
	{
		return Player != null && Player.HasBenefit(description);
	}

	protected virtual void OnPlayerBenefitsUpdated()
	{
	}

	protected virtual IShouter SpawnShouter()
	{
		return null;
	}

	protected virtual IAnimationManager SpawnAnimationManager()
	{
		return null;
	}

	/// <summary>
	/// Spawns the shouter, then the animation manager. If the shouter is null it returns early, so
	/// the animation manager is never spawned and AnimManager stays null.
	/// </summary>
	void StartupSubsystems()
	{
		Shouter = SpawnShouter();

		if (Shouter == null)
		{
			Debug.LogWarning(":Shouter: Failed to spawn shouter for game. Common shouter logic won't run!");
			return;
		}

		AnimManager = SpawnAnimationManager();

		if (AnimManager == null)
		{
			Debug.LogWarning(":AnimationManager: Failed to spawn AnimationManager for game. Common animation logic won't run!");
			return;
		}
	}

	/// <summary>
	/// Filled by CacheItemsByEquipmentType from store replies, keyed by equipment type.
	/// </summary>
	public readonly Dictionary<String, List<Item>> ItemsByEquipmentType = new Dictionary<string, List<Item>>();

	/// <summary>
	/// Reuses an existing server and calls Init again when it is not listening.
	/// </summary>
	public void StartAdminServer()
	{
		if (adminServer == null || !adminServer.IsListening)
		{
			if (adminServer == null)
				adminServer = new NetAdminServer();

			adminServer.Init();
		}
	}

	/// <summary>
	/// The server reference is cleared only if the server was listening.
	/// </summary>
	public void StopAdminServer()
	{
		if (adminServer != null && adminServer.IsListening)
		{
			adminServer.Close();
			adminServer = null;
		}
	}

	public bool IsAdminServerActive()
	{
		return adminServer != null && adminServer.IsListening;
	}

	public bool IsRemoteLogActive()
	{
		return adminServer != null && adminServer.EnableRemoteLog;
	}

	public void EnableRemoteLog(bool enable)
	{
		if (adminServer != null)
			adminServer.EnableRemoteLog = enable;
	}

	public void ToggleRemoteLog()
	{
		EnableRemoteLog(!IsRemoteLogActive());
	}

	/// <summary>
	/// Opens only for an admin with no menu already open. It stores the open state in PlayerPrefs
	/// and starts the admin server.
	/// </summary>
	private void OpenAdminMenu()
	{
		if (adminMenu == null && IsPlayerAdmin())
		{
			adminMenu = Instantiate(Resources.Load("Prefabs/Admin/AdminMenu")) as GameObject;
			PlayerPrefs.SetInt(ADMIN_MENU_PREF, 1);
			enableAdminMenu = true;
			StartAdminServer();
		}
	}

	/// <summary>
	/// forceClose set to true keeps the stored preference. The flag is cleared even when no menu
	/// exists, and the admin server keeps running.
	/// </summary>
	private void CloseAdminMenu(bool forceClose = false)
	{
		if (adminMenu != null)
		{
			Utils.Destroy(adminMenu);
			if (!forceClose)
			{
				PlayerPrefs.SetInt(ADMIN_MENU_PREF, 0);
			}
		}
		enableAdminMenu = false;
	}

	/// <summary>
	/// Queues the command under the list lock. It runs on a later Update, and only while this user
	/// is an admin.
	/// </summary>
	public void SendAdminCommand(AdminCommand command)
	{
		lock (deferredAdminCommands)
		{
			deferredAdminCommands.Add(command);
		}
	}

	/// <summary>
	/// Removing the same handler first stops it from being combined twice into the multicast
	/// delegate.
	/// </summary>
	public void RegisterAdminCommand(AdminCommandType command, OnAdminCommandDelegate listener)
	{
		UnregisterAdminCommand(command, listener); // Don't allow duplicates
		if (!adminCommandListeners.ContainsKey(command))
		{
			adminCommandListeners.Add(command, listener);
		}
		else
		{
			adminCommandListeners[command] += listener;
		}
	}

	public void UnregisterAdminCommand(AdminCommandType command, OnAdminCommandDelegate listener)
	{
		if (adminCommandListeners.ContainsKey(command))
		{
			adminCommandListeners[command] -= listener;
		}
	}

	public bool IsAdminMenuEnabled()
	{
		return EnableAdminMenu && IsPlayerAdmin();
	}

	/// <summary>
	/// Copies and clears the queue inside the lock, then runs the handlers outside it, so the lock
	/// is held only for the copy. While the user is not an admin, commands stay queued; commands
	/// with no handler are dropped.
	/// </summary>
	private void HandleAdminCommands()
	{
		if (IsPlayerAdmin())
		{
			List<AdminCommand> commands = null;

			lock (deferredAdminCommands)
			{
				if (deferredAdminCommands.Count > 0)
				{
					commands = new List<AdminCommand>(deferredAdminCommands);
					deferredAdminCommands.Clear();
				}
			}

			if (commands != null)
			{
				foreach (AdminCommand cmd in commands)
				{
					OnAdminCommandDelegate del;
					if (adminCommandListeners.TryGetValue(cmd.Type, out del) && del != null)
					{
						del(cmd);
					}
				}
			}
		}
	}

	/// <summary>
	/// Replies NoAdminMenu to a non-admin, Success after killing a connected or connecting socket,
	/// and Error otherwise.
	/// </summary>
	public void AdminKillConnection(AdminCommand command)
	{
		if (!IsPlayerAdmin())
		{
			command.FinishCommand(AdminCommandResponseType.NoAdminMenu);
			return;
		}

		AdminCommandResponseType response = AdminCommandResponseType.Error;

		if (smartfox != null)
		{
			if (smartfox.IsConnected || smartfox.IsConnecting)
			{
				Debug.Log("DEBUG: Killing Connection");
				smartfox.KillConnection();
				response = AdminCommandResponseType.Success;
			}
		}

		command.FinishCommand(response);
	}

	public void AdminToggleSFSDebug()
	{
		if (smartfox != null)
			smartfox.Debug = !smartfox.Debug;
	}

	public void ToggleAdminMenu()
	{
		EnableAdminMenu = !EnableAdminMenu;
	}

	public virtual void OpenPopupCurrencyAdded(CurrencyType type, int amount = 0)
	{
		var scene = GameController.GetCurrentScene();

		scene.OpenPopup<PopupCurrencyAdded>((p) =>
		{
			p.Init(type, amount);
		});
	}

	/// <summary>
	/// An admin request carried from the admin socket to the main thread. Client, when set,
	/// receives the response.
	/// </summary>
	public struct AdminCommand
	{
		public AdminCommandType Type;
		public Hashtable Data;
		public NetSocketAdmin Client;

		public AdminCommand(AdminCommandType commandType)
		{
			Type = commandType;
			Data = null;
			Client = null;
		}

		public AdminCommand(AdminCommandType commandType, Hashtable data)
		{
			Type = commandType;
			Data = data;
			Client = null;
		}

		public AdminCommand(AdminCommandType commandType, Hashtable data, NetSocketAdmin client)
		{
			Type = commandType;
			Data = data;
			Client = client;
		}

		/// <summary>
		/// A missing "type" becomes UnkownCommand, and other values go through EnumFromStringSafe.
		/// If an exception is thrown, the result is an UnkownCommand without a client, so no
		/// response can be sent for it.
		/// </summary>
		public static AdminCommand FromHash(Hashtable hash, NetSocketAdmin client = null)
		{
			try
			{
				AdminCommandType type = hash.Contains("type") ? Utils.EnumFromStringSafe<AdminCommandType>(hash["type"].ToString()) : AdminCommandType.UnkownCommand;
				Hashtable data = hash.Contains("data") ? hash["data"] as Hashtable : null;
				return new AdminCommand(type, data, client);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return new AdminCommand(AdminCommandType.UnkownCommand, null);
			}
		}

		/// <summary>
		/// Counterpart of FromHash: the type as its name string plus the raw data table.
		/// </summary>
		public Hashtable ToHash()
		{
			try
			{
				Hashtable hash = new Hashtable();
				hash.Add("type", Type.ToString());
				hash.Add("data", Data);
				return hash;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return new Hashtable();
			}
		}

		/// <summary>
		/// Sends the data and response type to the client as a Command_Response message; nothing is
		/// sent when there is no client.
		/// </summary>
		public bool FinishCommand(AdminCommandResponseType response, Hashtable data)
		{
			if (Client != null)
			{
				Hashtable message = new Hashtable();
				message.Add("data", data);
				message.Add("type", response);
				Client.Send(new NetAdminServer.NetAdminMessage(NetAdminServer.AdminServerMessageType.Command_Response, message));
			}
			return false;
		}

		public bool FinishCommand(AdminCommandResponseType response)
		{
			return FinishCommand(response, null);
		}
	}

	/// <summary>
	/// Sent to the admin client as the "type" of a command response.
	/// </summary>
	public enum AdminCommandResponseType
	{
		UnkownResponse = -1,
		Success = 0,
		Error = 1,
		NoAdminMenu = 2,
	}

	public enum AdminCommandType
	{
		UnkownCommand = -1,
		KillConnection = 0,
		ToggleRemoteLogging = 1,
		GameCommand1 = 2,
		GameCommand2 = 3,
		GameCommand3 = 4,
		GameCommand4 = 5,
		GameCommand5 = 6,
		GameCommand6 = 7,
		GameCommand7 = 8,
		GameCommand8 = 9,
		GameCommand9 = 10,
		GameCommand10 = 11,
	}

	public delegate void FriendsInvited(int amount);

	public delegate void OnAdminCommandDelegate(AdminCommand command);
}
}
