/*
 * Drives the whole game in GameRun sessions and checks what it did: settings audio, localized
 * labels, remote sprites, asset bundle sets and the framework lobby. Each test opens a GameRun in
 * a using block, optionally writing data files through the constructor's callback before the game
 * starts, then feeds touch and wait commands through run.Run. It polls conditions with run.WaitFor
 * and checks PlayerPrefs, the Backend and GameServer request logs, and live game objects. The
 * helpers count logged backend requests, build minimal image headers, write files under the run's
 * data folder and wait on callbacks. The system language and PlayerPrefs are static, so a test
 * that changes the language sets it back in finally.
 */
using System;
using System.IO;
using System.Linq;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// Read through the persistent GameClient singleton on every access, so WaitFor conditions
        /// check it for null before they use it.
        /// </summary>
        static IShouter Shouter
        {
            get { return PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter; }
        }

        static DownloadController Downloads
        {
            // Null until the GameController exists, so a WaitFor condition can poll this before
            // start-up without throwing.
            get { return GameController.Instance == null ? null : GameController.Instance.DownloadController; }
        }

        static int Requests(string path)
        {
            // Locks the log list so the count does not run while another holder of the same lock
            // changes it. The match is a plain substring test, so a path also counts lines for
            // longer paths that contain it.
            lock (Servers.Backend.Log)
            {
                return Servers.Backend.Log.Count(l => l.Contains(path));
            }
        }

        // The first bytes of a PNG of that size (the engine stand-in reads the size from its header).
        static byte[] Png(int width, int height)
        {
            // Builds a 24-byte buffer: the 16-byte prefix is copied first, then the width goes
            // big-endian into bytes 18 and 19 and the height into bytes 22 and 23. Bytes 16, 17,
            // 20 and 21 stay zero, so only sizes up to 65535 fit. For example, Png(64, 32) sets
            // png[18] = 0, png[19] = 64, png[22] = 0 and png[23] = 32.
            byte[] png = new byte[24];
            new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 }.CopyTo(png, 0);
            png[18] = (byte)(width >> 8); png[19] = (byte)width;
            png[22] = (byte)(height >> 8); png[23] = (byte)height;
            return png;
        }

        static void WriteBytes(GameRun run, string relative, byte[] bytes)
        {
            // The relative path is joined to the run's data folder. The parent folders are created
            // first because File.WriteAllBytes does not create them.
            string path = Path.Combine(run.Data, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        [Fact]
        public void SettingsButtonTurnsMusicAndEffectsOffAndKeepsThem()
        {
            using (GameRun run = new GameRun())
            {
                // The login scene plays the game bank's background music through the shouter.
                Assert.True(run.WaitFor(() => Shouter != null && Shouter.IsMusicPlaying(), 10));
                // The log line shows that the music started through the shouter with this key, not
                // by a direct play on an audio source.
                Assert.Contains(":Shouter: ShoutMusic taldario.commonshouterkeys.backgroundmusic", run.Log);
                // Single throws unless exactly one source is playing, so this also checks that
                // there is one background track and not two.
                AudioSource music = AudioManager.Instance.GetComponents<AudioSource>().Single(s => s.isPlaying);
                Assert.Equal("background", music.clip.name);

                run.LogIn();
                // The menu is opened before its settings button can be touched. The last wait
                // gives the checkbox changes time to reach the prefs and the music volume.
                run.Run("touch RightCornerMenuTemplate", "wait 1", "touch ButtonSettings", "touch CheckBoxMusic", "touch CheckBoxSound", "wait 1.5");

                // The default is 1, so a key that was never written fails the check instead of
                // passing as 0.
                Assert.Equal(0, PlayerPrefs.GetInt("musicEnabled", 1));
                Assert.Equal(0, PlayerPrefs.GetInt("sfxEnabled", 1));
                Assert.Equal(0f, music.volume);
                Assert.False(AudioManager.Instance.IsMusicEnabled() || AudioManager.Instance.IsSfxEnabled());
            }
        }

        static tk2dTextMesh MakeLabel(string key)
        {
            GameObject go = new GameObject(key);
            tk2dTextMesh text = go.AddComponent<tk2dTextMesh>();
            LocalizedLabel label = go.AddComponent<LocalizedLabel>();
            label.IsKeyAbsolute = true;
            label.LocaleKey = key;
            return text;
        }

        [Fact]
        public void LabelsShowDownloadedTranslationsWithEnglishFallback()
        {
            // The language is static engine state that other tests share. The finally block puts
            // English back even when an assert throws.
            StandInEngine.SystemLanguage = SystemLanguage.Spanish;
            try
            {
                using (GameRun run = new GameRun(r =>
                {
                    // Written before the game starts: an English common file dated 5 and a Spanish
                    // game file dated 7, with no Spanish common file.
                    r.WriteData("backend/translations/common_en.properties", "__LAST_UPDATE__=5\nTitle.Common=Welcome\n");
                    r.WriteData("backend/translations/numbers_es.properties", "__LAST_UPDATE__=7\nTitle.Game=Hola\nTitle.Sale=Oferta {hoy}\n");
                }))
                {
                    tk2dTextMesh common = MakeLabel("Title.Common");
                    tk2dTextMesh game = MakeLabel("Title.Game");
                    // The message shows both texts when the wait times out.
                    Assert.True(run.WaitFor(() => common.text == "Welcome" && game.text == "Hola", 10), common.text + " / " + game.text);
                    // A translation that no argument count can format shows as it is.
                    tk2dTextMesh sale = MakeLabel("Title.Sale");
                    Assert.True(run.WaitFor(() => sale.text == "Oferta {hoy}", 2), sale.text);
                    // No Spanish common file: English is fetched and not kept; the Spanish game file is kept with its date.
                    Assert.True(Requests("/api/translations/unity/common_es.properties") + Requests("/api/translations/unity/common_es/lastUpdate") > 0);
                    // The common date stays at "0" because the English fallback's 5 is not stored.
                    // The game key holds the 7 from the Spanish file.
                    Assert.Equal("0", PlayerPrefs.GetString(Locales.CommonLastUpdateKey, "0"));
                    Assert.Equal("7", PlayerPrefs.GetString(Locales.GameLastUpdateKey, "0"));
                    run.Run("show");
                    // The show command writes each label's key and text to the run log.
                    Assert.Contains("label: Title.Game = Hola", run.Log);
                }
            }
            finally
            {
                StandInEngine.SystemLanguage = SystemLanguage.English;
            }
        }

        [Fact]
        public void RemoteSpriteDownloadsFromContentHostAndCachesOnDisk()
        {
            // The image sits only under the 2x folder, so a successful show proves the sprite
            // asked for the 2x variant.
            using (GameRun run = new GameRun(r => WriteBytes(r, "backend/static/promo/banner/2x/image.png", Png(64, 32))))
            {
                Assert.True(run.WaitFor(() => Downloads != null && Downloads.Initialized && GameController.Instance.globalSerivicesStarted, 10));
                RemoteSprite sprite = new GameObject("Banner").AddComponent<RemoteSprite>();
                Assert.True(Show(run, sprite, "promo/banner.png"));
                // The width of 64 comes from the header bytes that Png wrote.
                Assert.Equal(64, sprite.GetComponentInChildren<SpriteRenderer>().sprite.texture.width);
                Assert.Equal(1, Requests("GET /static/promo/banner/2x/image.png"));

                // Within its hour the image comes from the disk cache; each use renews the entry with the
                // lifetime given, so a lifetime of 0 makes the next use fetch it again.
                sprite.Cachevalue = 0;
                // Still served from the cache (one request). This use renews the entry with
                // lifetime 0, so the next show fetches again and the count becomes 2.
                Assert.True(Show(run, sprite, "promo/banner.png"));
                Assert.Equal(1, Requests("GET /static/promo/banner/2x/image.png"));
                Assert.True(Show(run, sprite, "promo/banner.png"));
                Assert.Equal(2, Requests("GET /static/promo/banner/2x/image.png"));

                // A missing image is tried under both layouts and reported as failed.
                Assert.False(Show(run, sprite, "promo/none.png"));
                // The count covers only the path with the En suffix. The other layout's request
                // has a different path and is not counted here.
                Assert.Equal(1, Requests("GET /static/promo/2x/noneEn.png"));
            }
        }

        static bool Show(GameRun run, RemoteSprite sprite, string image)
        {
            // Stays null until the callback runs. If WaitFor times out, its assert fails before
            // .Value is read.
            bool? shown = null;
            sprite.SetSprite(image, ok => shown = ok);
            Assert.True(run.WaitFor(() => shown != null, 10));
            return shown.Value;
        }

        [Fact]
        public void MasterBundleConfigFromContentHostLoadsItsBundles()
        {
            const string folder = "backend/static/unity/assetBundles/numbers/android/";
            using (GameRun run = new GameRun(r =>
            {
                // Three bundles, with only extra marked as not required. The Main collection names
                // indexes 0, 2 and 9. Only ui is written to the folder at first.
                r.WriteData(folder + "master.json", "{\"name\": \"lobby\", \"version\": 3, \"bundles\": [{\"name\": \"ui\", \"version\": 3},"
                    + " {\"name\": \"extra\", \"version\": 1, \"isrequired\": false}, {\"name\": \"sounds\", \"version\": 2}],"
                    + " \"collections\": {\"Main\": [0, 2, 9]}}");
                WriteBytes(r, folder + "ui.unity3d", new byte[] { 1, 2, 3 });
            }))
            {
                Assert.True(run.WaitFor(() => Downloads != null && Downloads.Initialized && GameController.Instance.globalSerivicesStarted, 10));
                string url = GameController.GetGlobalString("static_content_server_url", null) + "/unity/assetBundles/numbers/android/master.json";
                AssetBundleManager.MasterBundleConfig master = null;
                // The callback parses the file that the controller saved under its binary download
                // path, then returns the data unchanged.
                Downloads.Download(url, DownloadController.FileType.binary, DownloadController.CacheType.ExpireTime, 3600, (ok, data) =>
                {
                    master = AssetBundleManager.MasterBundleConfig.CreateOrNull(DownloadController.GetDownloadPath(DownloadController.FileType.binary, Utils.FileNameFromURL(url)));
                    return data;
                });
                Assert.True(run.WaitFor(() => master != null, 10));
                Assert.Equal(new[] { "ui", "extra", "sounds" }, master.BundleList.Select(b => b.Name));
                // The lowercase name still finds Main. Index 9 has no bundle, so only indexes 0
                // (ui) and 2 (sounds) come back.
                Assert.Equal(new[] { "ui", "sounds" }, master.GetBundlesFromCollection("main").Select(b => b.Name));

                // "sounds" is required and missing: the set is not registered.
                bool? loaded = null;
                master.Load(ok => loaded = ok);
                Assert.True(run.WaitFor(() => loaded != null, 10));
                Assert.False(loaded);
                // After a failed load, no set is registered, yet ui, which did download, stays
                // loaded.
                Assert.Empty(AssetBundleManager.Instance.MasterBundles);
                Assert.True(AssetBundleManager.Instance.HasAssetBundle("ui"));
                // The bundle request carries the version from master.json (3) as a query value.
                Assert.Equal(1, Requests("GET /static/unity/assetBundles/numbers/android/ui.unity3d?bundle_version=3 -> 200"));

                // Two downloads of it at once both finish: the second finds the bundle the first fetched.
                WriteBytes(run, folder + "sounds.unity3d", new byte[] { 4 });
                bool? first = null, second = null;
                // Both calls are started before either one finishes, for the same bundle.
                AssetBundleManager.DownloadAssetBundleStatic(master.BundleList.Last(), ok => first = ok);
                AssetBundleManager.DownloadAssetBundleStatic(master.BundleList.Last(), ok => second = ok);
                Assert.True(run.WaitFor(() => first != null && second != null, 10));
                Assert.True(first == true && second == true);

                // Once it is there, the optional missing bundle does not stop the set.
                loaded = null;
                master.Load(ok => loaded = ok);
                Assert.True(run.WaitFor(() => loaded != null, 10));
                // Now ui and sounds are present. Only the optional extra is missing, so the set
                // loads and is registered once.
                Assert.True(loaded);
                Assert.Same(master, AssetBundleManager.Instance.MasterBundles.Single());
            }
        }
    

        [Fact]
        public void FrameworkLobbyCreatesGameAndPlaysNow()
        {
            // Rewrites the start of the user record in the server data so it begins with 12 and
            // two long values. The rest of the file stays as written.
            using (GameRun run = new GameRun(r => r.WriteData("gameserver.json", File.ReadAllText(Path.Combine(r.Data, "gameserver.json")).Replace("[\"Tester\", 1, 0,", "[12, {\"t\": \"long\", \"v\": 100000}, {\"t\": \"long\", \"v\": 0},"))))
            {
                // A game with the framework's own lobby: its lobby scene holds TaldaRio.LobbyScene.
                run.Host.Scenes["PreLobbyScene"] = new[] { "TaldaRio.LobbyScene" };
                run.LogIn();
                run.Run("wait 2", "touch ButtonCreateGame", "wait 2", "touch CheckBoxPlayers3", "touch ButtonCreate", "wait 1");
                // CheckBoxPlayers3 gives numUsers 3. The coin value is the popup's own default.
                Assert.Contains(Servers.GameServer.Log, l => l.StartsWith("ext room.new {\"numUsers\":3,\"coinsl\":5000,\"private\":false"));

                // This game's client has no game modes: play now asks for a room at once.
                run.Run("touch ButtonPlayNow", "wait 0.5");
                Assert.Contains(Servers.GameServer.Log, l => l.StartsWith("ext room.play {\"guest\":true"));

                // With modes, the lobby's mode picker: the next mode, remembered.
                LobbyScene lobby = (LobbyScene)GameController.GetCurrentScene();
                // Opens the play-now popup with two modes, classic first. Touching next then
                // selects fast.
                lobby.OpenPopup<PopupPlayNow>(p => p.Init(new[] { new PopupCreateGame.GameMode { ServerKey = "classic", LocaleKey = "Mode.Classic" }, new PopupCreateGame.GameMode { ServerKey = "fast", LocaleKey = "Mode.Fast" } }));
                run.Run("wait 1");
                UnityEngine.Object.FindObjectOfType<PopupPlayNow>().GetChildCheckBox("checkbox"); // as the prefab holds it
                run.Run("touch ButtonGameModeNext", "touch PopupPlayNow/checkbox", "touch PopupPlayNow/ButtonCreate", "wait 0.5");
                Assert.Contains(Servers.GameServer.Log, l => l.StartsWith("ext room.play {\"gameMode\":\"fast\""));
                // The chosen mode's server key is kept under the popup's prefs key.
                Assert.Equal("fast", PlayerPrefs.GetString(PopupPlayNow.PLAYNOW_KEY, null));
            }
        }

        /// <summary>
        /// One store item with the given id, a price of 900 coins, and the type as its only
        /// equipment type, typed as a string array.
        /// </summary>
        static string ItemsReply(int id, string type)
        {
            return "{\"params\": {\"et\": \"" + type + "\", \"items\": [{\"id\": " + id + ", \"scope\": 1, \"costCoins\": 900, \"equipmentTypes\": {\"t\": \"string[]\", \"v\": [\"" + type + "\"]}}]}}";
        }

        [Fact]
        public void FrameworkCreateGameBuysMissingOptionsAndInvitesFriends()
        {
            using (GameRun run = new GameRun(r =>
            {
                // Besides the user record, the server data is changed so that private games are
                // free.
                r.WriteData("gameserver.json", File.ReadAllText(Path.Combine(r.Data, "gameserver.json")).Replace("[\"Tester\", 1, 0,", "[12, {\"t\": \"long\", \"v\": 100000}, {\"t\": \"long\", \"v\": 0},").Replace("\"freePrivateGame\": false", "\"freePrivateGame\": true"));
                // Items 502 (pairs) and 503 (fast) are offered. A buy answers with id 503.
                r.WriteData("replies/store.itemsByEquipmentType.json", "[" + ItemsReply(502, "lobby.pair.game") + ", " + ItemsReply(503, "lobby.fast.game") + "]");
                r.WriteData("replies/store.buy.json", "{\"params\": {\"id\": 503}}");
            }))
            {
                run.Host.Scenes["PreLobbyScene"] = new[] { "TaldaRio.LobbyScene" };
                run.LogIn();
                // An online friend in a room, and one friend slot in the popup as the prefab holds it.
                string pal = "{\"cmd\": \"lobby.listfriends\", \"params\": {\"f\": [{\"id\": {\"t\": \"long\", \"v\": 2002}, \"f\": {\"t\": \"long\", \"v\": 77}, \"nickname\": \"Pal\", \"online\": true,"
                    + " \"p\": {\"t\": \"long[]\", \"v\": [1, 2, 3]}, \"coinsl\": {\"t\": \"long\", \"v\": 100}, \"achievement\": 0, \"r\": {\"id\": 5}}]}}";
                // Pushes an online friend in a room, before the create-game popup is opened.
                Servers.GameServer.Push(pal);
                ((GameObject)Resources.Load("Prefabs/Popups/PopupCreateGame")).transform.FindChild("PanelRight/VirtualListFriends/Slot0");
                run.Run("wait 2", "touch ButtonCreateGame", "wait 2");
                // The open list's row follows every update: Pal goes offline, then comes back in his room.
                Servers.GameServer.Push(pal.Replace("\"online\": true", "\"online\": false"));
                run.Run("wait 1");
                Servers.GameServer.Push(pal);
                run.Run("wait 1");

                // Pairs is owned (inventory), fast is not, private is free without an item.
                string ask = Servers.GameServer.Log.Single(l => l.StartsWith("ext store.inventory") && l.Contains("lobby.pair.game"));
                // Takes the "c" number, which may be negative, from the logged inventory request
                // so that the pushed answer carries the same value back.
                string c = System.Text.RegularExpressions.Regex.Match(ask, "\"c\":(-?\\d+)").Groups[1].Value;
                // The inventory holds only item 502, so pairs counts as owned and fast must be
                // bought.
                Servers.GameServer.Push("{\"cmd\": \"store.inventory\", \"params\": {\"c\": " + c + ", \"inventory\": [{\"id\": {\"t\": \"long\", \"v\": 1}, \"item\": {\"id\": 502, \"equipmentTypes\": {\"t\": \"string[]\", \"v\": [\"lobby.pair.game\"]}}}]}}");
                run.Run("wait 1", "touch ImagePrivateGame/CheckBox", "touch ImagePairsGame/CheckBox", "touch ImageFastGame/CheckBox", "touch CheckBoxJoin", "touch ButtonCreate", "wait 1");

                // Single also checks that exactly one purchase was sent, and that it was for the
                // item that was not owned.
                Assert.StartsWith("ext store.buy {\"id\":503,", Servers.GameServer.Log.Single(l => l.StartsWith("ext store.buy")));
                string room = Servers.GameServer.Log.Single(l => l.StartsWith("ext room.new"));
                // Four users, a private game, and the online friend invited by nickname, with the
                // join checkbox set.
                Assert.StartsWith("ext room.new {\"numUsers\":4,\"coinsl\":5000,\"private\":true,\"guest\":true,\"invitees\":[\"Pal\"]", room);
                Assert.Contains("\"pairs\":true,\"fast\":true", room);
            }
        }
    }
}
