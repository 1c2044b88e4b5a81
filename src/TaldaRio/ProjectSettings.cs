using System;
using UnityEngine;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
	/// <summary>
	/// Holds every project-wide setting in one asset; the static getters below each fall back to a
	/// fixed value when GetInstance returns null, so callers never need their own null check on the
	/// settings object.
	/// </summary>
	public class ProjectSettings : BaseSettings<ProjectSettings>
	{
        public List<PlatformSettingsEntry> PlatformSettings = new List<PlatformSettingsEntry>();
		public GameSettingsEntry GameSettings = new GameSettingsEntry();
        public GameStyleSettingsEntry GameStyleSettings = new GameStyleSettingsEntry();
		public SceneSettingsEntry SceneSettings = new SceneSettingsEntry();
		public MusciSettingsEntry MusicSettings = new MusciSettingsEntry();
        public IntegrationSettingsEntry IntegrationSettings = new IntegrationSettingsEntry();
        public FacebookSettingsEntry FacebookSettings = new FacebookSettingsEntry();
        public GooglePlusSettingsEntry GooglePlusSettings = new GooglePlusSettingsEntry();
        public RuntimeSettingsEntry RuntimeSettings = new RuntimeSettingsEntry();
		

		/// <summary>
		/// Returns an UnknownPlatformSettingsEntry (Platform == Unsupported) instead of null when
		/// no settings exist, so callers test Platform rather than null.
		/// </summary>
		public static PlatformSettingsEntry GetPlatformSettings() 
		{
			ProjectSettings settings = GetInstance();
			if (settings != null) {
				return settings.GetCurrentPlatformSettings();
			}
			return new UnknownPlatformSettingsEntry();
		}

		/// <summary>
		/// Linear scan returning the first entry for the platform, so with duplicate entries later
		/// ones are never reached; a missing platform yields a new Unsupported entry, never null.
		/// </summary>
		public PlatformSettingsEntry GetPlatformSettings(SupportedPlatforms platform)
		{
			for (int i = 0; i < PlatformSettings.Count; i++) {
				if (PlatformSettings [i].Platform == platform) {
					return PlatformSettings [i];
				}
			}
			return new UnknownPlatformSettingsEntry();
		}

        /// <summary>
        /// Looks up the iOS entry on iOS builds and the Android entry on any other build.
        /// </summary>
        public PlatformSettingsEntry GetCurrentPlatformSettings()
		{
#if UNITY_IOS || UNITY_IPHONE
            return GetPlatformSettings(SupportedPlatforms.Ios);
#else
            return GetPlatformSettings(SupportedPlatforms.Android);
#endif
		}

		public enum SpinnerType
		{
			None,
			Default,
			Random,
			Game
		}

		/// <summary>
		/// The editor and player builds read separate fields, so the environment used in Play mode
		/// can differ from the shipped one without editing the asset.
		/// </summary>
		public static GameController.EnvironmentType GetEnvironment()
		{
			ProjectSettings settings = GetInstance();
			if (settings != null) {
				return Application.isEditor ? settings.RuntimeSettings.EditorEnvironment : settings.RuntimeSettings.Environment;
			}
			return GameController.EnvironmentType.Production;
		}

		/// <summary>
		/// Demo and Dev map to their own ids; any other environment, including Production, falls to
		/// the production id.
		/// </summary>
		public static string GetFacebookAppId()
		{
			ProjectSettings settings = GetInstance();
			if (settings != null) {
				GameController.EnvironmentType environment = Application.isEditor ? settings.RuntimeSettings.EditorEnvironment : settings.RuntimeSettings.Environment;

				switch (environment) {
				case GameController.EnvironmentType.Demo: 
						return settings.FacebookSettings.DemoAppId;
				case GameController.EnvironmentType.Dev: 
						return settings.FacebookSettings.DevAppId;
				default: 
						return settings.FacebookSettings.ProdAppId;
				}
			}
            // Sentinel returned only when no settings instance exists.
            return "FAILED_TO_GET_FB_ID";
		}

		/// <summary>
		/// Same environment selection as GetFacebookAppId: Demo and Dev get their hosts, everything
		/// else the production host.
		/// </summary>
		public static string GetGameHost()
		{
			ProjectSettings settings = GetInstance();
			if (settings != null) {
				GameController.EnvironmentType environment = Application.isEditor ? settings.RuntimeSettings.EditorEnvironment : settings.RuntimeSettings.Environment;

				switch (environment) {
				case GameController.EnvironmentType.Demo: return settings.GameSettings.DemoGameHost;
				case GameController.EnvironmentType.Dev: return settings.GameSettings.DevGameHost;
				default: return settings.GameSettings.ProdGameHost;
				}
			}
			return "game.example"; 
		}

		/// <summary>
		/// An Unsupported entry reports 0 instead of its own GameVersion field.
		/// </summary>
		public static int GetGameVersion() 
		{ 
			PlatformSettingsEntry platSettings = GetPlatformSettings();
			return (platSettings.Platform != SupportedPlatforms.Unsupported) ? platSettings.GameVersion : 0;
		}

		public static int GetPropertiesVersion() 
		{ 
			ProjectSettings settings = GetInstance();
			return (settings != null) ? settings.GameSettings.PropertiesVersionCode : 0;
		}

		/// <summary>
		/// Zero-pads to at least four digits: 7 gives "0007", 123 gives "0123"; 12345 stays "12345"
		/// and -5 gives "-0005".
		/// </summary>
		public static string GetPropertiesVersionString() 
		{ 
			return GetPropertiesVersion().ToString("D4");
		}

		public static string GetGameName()
		{
			ProjectSettings settings = GetInstance();
			return (settings != null) ? settings.GameSettings.Name : string.Empty;
		}

		public static int GetGameId()
		{
			ProjectSettings settings = GetInstance();
			return (settings != null) ? settings.GameSettings.Id : 0;
		}

		/// <summary>
		/// None, or any value not listed, returns null, as does a missing settings instance; a
		/// listed type may also yield null if its prefab field is unset.
		/// </summary>
		public static GameObject GetSpinner(SpinnerType type)
		{
			ProjectSettings settings = GetInstance();
			if (settings != null) {
				switch (type) {
					case SpinnerType.Random: return settings.GameStyleSettings.RandomSpinnerPrefab;
					case SpinnerType.Game: return settings.GameStyleSettings.GameSpinnerPrefab;
					case SpinnerType.Default: return settings.GameStyleSettings.DefaultSpinnerPrefab;
				}
			}

			return null;
		}

		/// <summary>
		/// Matches names case-insensitively and skips disabled entries, so a disabled scene reads
		/// as not configured; the first enabled match wins.
		/// </summary>
		public static SceneItemSettingsEntry GetSceneSettings(string sceneName)
		{
			ProjectSettings settings = ProjectSettings.GetInstance();
			if (settings != null) {
				for (int i = 0; i < settings.SceneSettings.Scenes.Count; i++) {
					SceneItemSettingsEntry sceneSettings = settings.SceneSettings.Scenes [i];
					if (sceneSettings.Enable && sceneSettings.Name.EqualsIgnoreCase(sceneName)) {
						return sceneSettings;
					}
				}
			}

			return null;
		}

		#region Platform settings Subclasses
		/// <summary>
		/// Unsupported is -1 so Android and Ios keep the values 0 and 1.
		/// </summary>
		public enum SupportedPlatforms
		{
			Unsupported = -1,
			Android,
			Ios,
		}

		[Serializable]
		public class PlatformSettingsEntry
		{
			public SupportedPlatforms Platform;
			public string BundleIdentifier;
			public string BundleVersion;
			public string ScriptDefines;
            public string GooglePlayPublicKey;

			/// <summary>
			/// Hidden from the Inspector but still serialized, since the field stays public.
			/// </summary>
			[HideInInspector]
			public int GameVersion;
			public int AndroidBundleVersionCode;
		}

		[Serializable]
		public class UnknownPlatformSettingsEntry : PlatformSettingsEntry
		{
			public UnknownPlatformSettingsEntry()
			{
				Platform = SupportedPlatforms.Unsupported;
			}
		}

		[Serializable]
		public class AndroidPlatformSettingsEntry : PlatformSettingsEntry
		{
			public AndroidPlatformSettingsEntry()
			{
				Platform = SupportedPlatforms.Android;
				// -1 marks a version code not yet set on new Android entries.
				AndroidBundleVersionCode = -1;
			}
		}

		[Serializable]
		public class IosPlatformSettingsEntry : PlatformSettingsEntry
		{
			public IosPlatformSettingsEntry()
			{
				Platform = SupportedPlatforms.Ios;
			}
		}
		#endregion // Platform settings Subclasses

		#region Game settings Subclasses

		[Serializable]
		public class AffiliateSettingsEntry
		{
			public bool IsAffiliateApp;
			public string AffiliateId;
		}

        [Serializable]
        public class PushNotificationSettingsEntry
        {
            public string GoogleConsoleProjectId = string.Empty;
            public bool EnableInAppNotifications;
        }

		[Serializable]
		public class GameSettingsEntry
		{
			public string Name;
			public string BaseName;
			public int Id;
			public int PropertiesVersionCode;
			public int MaxRounds;
			public int MaxPointsRounds;
			public int MinCoinsGame = 5000;
			public string ProdGameHost;
			public string DemoGameHost;
			public string DevGameHost;
            public bool HasLobbyChat = true;
			public int MaxActiveDownloads = 5;
			public int PurgeRate = 5;
            public int MemCacheSize = 50;
            public bool ShowPubli = true;
            public PushNotificationSettingsEntry PushNotifications = new PushNotificationSettingsEntry();
			public AffiliateSettingsEntry AffiliateSettings = new AffiliateSettingsEntry();
		}
		#endregion // Game settings Subclasses

		#region Lobby settings Subclasses

        [Serializable]
        public class GameStyleSettingsEntry
        {
            public GameObject DefaultSpinnerPrefab;
            public GameObject RandomSpinnerPrefab;
            public GameObject GameSpinnerPrefab;
        }

		#endregion // Lobby settings Subclasses

		#region Scene settings Subclasses

		[Serializable]
		public class SceneItemSettingsEntry
		{
			public string Name;
			public string Path;
			public bool Enable;
            public string BackgroundMusic = string.Empty;
			public float DefaultBackgroundVolume = 0.3f;
			public List<SupportedPlatforms> Platforms = new List<SupportedPlatforms>();

			/// <summary>
			/// Every new scene starts enabled.
			/// </summary>
			public SceneItemSettingsEntry(string name, string path)
			{
				Name = name;
				Path = path;
				Enable = true;
			}

			/// <summary>
			/// Copies the Platforms list contents into this entry's own list, so later edits to
			/// either list do not affect the other.
			/// </summary>
			public SceneItemSettingsEntry(SceneItemSettingsEntry other)
			{
				Name = other.Name;
				Path = other.Path;
				Enable = other.Enable;
                BackgroundMusic = other.BackgroundMusic;
				DefaultBackgroundVolume = other.DefaultBackgroundVolume;
				Platforms.AddRange(other.Platforms);
			}

			/// <summary>
			/// Compares case-sensitively against the configured name, unlike GetSceneSettings;
			/// these properties read the shared instance and throw if it is null.
			/// </summary>
			public bool IsLobbyScene 
			{ get { return GetInstance().SceneSettings.LobbySceneName.Equals(Name); } }

			public bool IsTabletGameScene 
			{ get { return GetInstance().SceneSettings.TabletGameSceneName.Equals(Name); } }

			public bool IsGameScene 
			{ get { return GetInstance().SceneSettings.GameSceneName.Equals(Name); } }

			public bool IsSquareScreen 
			{ get { return GetInstance().SceneSettings.AspectRatio4x3GameSceneName.Equals(Name); } }
		}

		[Serializable]
		public class SceneSettingsEntry
		{
			public string LobbySceneName = "LobbyScene";
			public string GameSceneName = "GameScene";
			/// <summary>
			/// Tablet and 4:3 names default to the regular game scene, so IsGameScene,
			/// IsTabletGameScene and IsSquareScreen are all true for "GameScene" until changed.
			/// </summary>
			public string TabletGameSceneName = "GameScene";
			public string AspectRatio4x3GameSceneName = "GameScene";
			public List<SceneItemSettingsEntry> Scenes = new List<SceneItemSettingsEntry>();
		}

		[Serializable]
		public class MusciSettingsEntry
		{
			public string BackgroundMusicPath = "Common/Audio/background";
			public string GameBackgroundMusicPath = "Common/Audio/background";
			public float DefaultBackgroundVolume = 0.3f;
			public float DefaultSFXVolume = 0.5f;
		}
		#endregion // Scene settings Subclasses

		#region Integration settings Subclasses
		[Serializable]
		public class IntegrationItemSettingsEntry
		{
			public string Name;
			public List<SupportedPlatforms> Platforms = new List<SupportedPlatforms>();
		}

		[Serializable]
		public class IntegrationSettingsEntry
		{
			public List<IntegrationItemSettingsEntry> Integrations = new List<IntegrationItemSettingsEntry>();
		}
		#endregion // Integration settings Subclasses

		[Serializable]
		public class FacebookSettingsEntry
		{
			public string ProdAppId;
			public string DemoAppId;
			public string DevAppId;
			public string GraphUrl = "http://graph.facebook.com/";
			/// <summary>
			/// Comma-separated scope list read as a single string.
			/// </summary>
			public string Permissions = "email,user_birthday,publish_actions,user_friends";
		}

		[Serializable]
		public class GooglePlusSettingsEntry
		{
			public string ServerOAuthClientId;
		}

		[Serializable]
		public class RuntimeSettingsEntry
		{
			public GameController.EnvironmentType Environment;
			public GameController.EnvironmentType EditorEnvironment;
			public string AdminServerIp;
			public int AdminServerPort = NetAdminServer.ADMIN_SERVER_PORT;
		}

		#region Affiliate fun
		/// <summary>
		/// Returns the live nested object, so changes to it change the settings asset in memory.
		/// </summary>
		public static AffiliateSettingsEntry GetAffiliateSettings()
		{
			ProjectSettings settings = ProjectSettings.GetInstance();
			if (settings != null) {

				return settings.GameSettings.AffiliateSettings;
			}
			return null;
		}

		/// <summary>
		/// True when Name differs from BaseName ignoring case; with no settings it is false.
		/// </summary>
		public static bool IsClone()
		{
			ProjectSettings settings = ProjectSettings.GetInstance();
			return ((settings != null) && !settings.GameSettings.Name.EqualsIgnoreCase(settings.GameSettings.BaseName));
		}

		/// <summary>
		/// Negates IsAffiliateApp; IsAffiliate below reads it directly, and both return false when
		/// settings are missing.
		/// </summary>
		public static bool IsOriginalGame()
		{
			ProjectSettings settings = ProjectSettings.GetInstance();
			return ((settings != null) && !settings.GameSettings.AffiliateSettings.IsAffiliateApp);
		}

		public static bool IsAffiliate()
		{
			ProjectSettings settings = ProjectSettings.GetInstance();
			return ((settings != null) && settings.GameSettings.AffiliateSettings.IsAffiliateApp);
		}
		#endregion
	}

	public static class SupportedPlatformsExt
	{
		public static bool IsAndroid(this ProjectSettings.SupportedPlatforms platform)
		{
			return platform == ProjectSettings.SupportedPlatforms.Android;
		}

		public static bool IsIos(this ProjectSettings.SupportedPlatforms platform)
		{
			return platform == ProjectSettings.SupportedPlatforms.Ios;
		}
	}
}
