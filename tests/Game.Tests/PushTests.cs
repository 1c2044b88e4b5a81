/*
 * Drives the game's push-notification handling end to end and checks the results. Each test builds
 * a GameRun, logs in and waits for the device endpoint. It then calls the PSPluginController
 * methods with push payloads as the native plugin would. Results are read from the screen dump,
 * the backend and game-server logs, and StandInEngine.OpenedUrls. Shown isolates the output of one
 * "show" command, and Requested matches backend request lines by prefix. PushReady must come
 * first, because pushes sent before the endpoint exists are not processed.
 */
using System.IO;
using System.Linq;
using Servers;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PushTests
    {
        // Logs in and waits until the push service has its backend endpoint (pushes are processed only then).
        static GameRun PushReady(System.Action<GameRun> prepare = null)
        {
            // The prepare callback gets the run before LogIn, so tests use it to rewrite data
            // files the login then reads.
            GameRun run = new GameRun(prepare);
            run.LogIn();
            // Passing run.Log as the message makes a timeout print the whole game log.
            Assert.True(run.WaitFor(() => run.Log.Contains("SNS Endpoint created")), run.Log);
            return run;
        }

        // What the native plugin sends: METHOD of PSPluginController with the push's payload.
        static void Push(GameRun run, string method, string payload)
        {
            // Push(run, "OnPushMessage", "\"idPush\": \"p1\"") sends: send PSPluginController
            // OnPushMessage {"payload": {"idUser": 1001, "idPush": "p1"}}. The trailing "wait 1"
            // lets the game handle it before the next step. The idUser 1001 is also what the
            // callback queries below expect.
            run.Run("send PSPluginController " + method + " {\"payload\": {\"idUser\": 1001, " + payload + "}}", "wait 1");
        }

        static string Shown(GameRun run)
        {
            // The log length is taken before the dump, so the substring holds only this dump.
            // Labels from earlier screens cannot satisfy a later assertion.
            int from = run.Log.Length;
            run.Run("show");
            return run.Log.Substring(from);
        }

        static bool Requested(string start)
        {
            // Matches by prefix, so the rest of a request line (further query values) may vary.
            // ToArray takes the log as it is at this moment.
            return Backend.Log.ToArray().Any(l => l.StartsWith(start));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LoginRegistersDeviceEndpointAndTellsDeviceWhetherNotificationsAreOn(bool on)
        {
            using (GameRun run = PushReady(r =>
            {
                // With notifications on, the default data is used unchanged; off needs all three
                // settings below.
                if (!on)
                {
                    // Notifications not forced on by the global properties (kept from an earlier session), and turned off by the player.
                    string props = Path.Combine(r.Data, "backend", "deviceProperty.json");
                    // Inserts the notifications object right after the opening of "game", so the
                    // backend's global properties no longer force notifications on.
                    File.WriteAllText(props, File.ReadAllText(props).Replace("\"game\": {", "\"game\": { \"notifications\": { \"alwaysenbaled\": false },"));
                    // The player folder may not exist yet on a fresh run, and the two writes below
                    // need it.
                    Directory.CreateDirectory(r.Player);
                    File.WriteAllText(Path.Combine(r.Player, "global_props.json"), "{\"game\": {\"notifications\": {\"alwaysenbaled\": false}}}");
                    // A tab-separated int preference set to 0 is the player's own switch turning
                    // pushes off.
                    File.WriteAllText(Path.Combine(r.Player, "PlayerPrefs.txt"), "i\tps.config.push.enable\t0\n");
                }
            }))
            {
                // Login registers the device with the backend through createEndPoint.
                Assert.Contains(Backend.Log.ToArray(), l => l.StartsWith("POST /api/amazonSNS/createEndPoint/1"));
                Assert.Contains("PSGcmWrapper.Register (push plugin stand-in): " + AndroidPushPlugin.DeviceToken, run.Log);
                // Only the last Enable/Disable call counts, since startup may toggle notifications
                // before the saved settings are applied.
                string last = run.Log.Split('\n').Last(l => l.Contains("PSGcmWrapper.") && l.Contains("Notifications"));
                Assert.Contains(on ? "EnableNotifications" : "DisableNotifications", last);
            }
        }

        [Fact]
        public void PushLandsInInboxOrShowsAtOnceAndExpiredIsDropped()
        {
            using (GameRun run = PushReady())
            {
                // p1 arrives through OnPushMessage, so it is filed in the inbox rather than shown.
                Push(run, "OnPushMessage", "\"action\": 0, \"idPush\": \"p1\", \"title\": \"Hello\", \"body\": \"In the inbox\"");
                // p2 carries "expire": 1 and is also filed; the test expects it to be refused when
                // viewed.
                Push(run, "OnPushMessage", "\"action\": 0, \"idPush\": \"p2\", \"title\": \"Old\", \"body\": \"Gone\", \"expire\": 1");
                // OnPushMessageProcessed shows p3 at once in PopupSystem and does not file it.
                Push(run, "OnPushMessageProcessed", "\"action\": 0, \"idPush\": \"p3\", \"title\": \"Now\", \"body\": \"Shown at once\"");
                string shown = Shown(run);
                Assert.Contains("label: PopupSystem/LabelText = Shown at once", shown);

                // The inbox's corner button counts the unread ones on the menu's badge.
                run.Run("touch PopupSystem/ButtonBuy", "wait 1");
                // 2 = p1 and p2; p3 was shown instead of filed. The count is read after dismissing
                // p3's popup.
                Assert.Contains("LeftCornerMenuTemplate(Clone)/NotifyIconTemplate(Clone)/LabelCount = 2", Shown(run));
                run.Run("touch LeftCornerMenuTemplate", "wait 1", "touch ButtonInbox", "wait 1");
                shown = Shown(run);
                Assert.Contains("PopupInbox/LabelMessages = 2 / 2", shown);
                // Bar 0 is p1, which leaves bar 1 for the expired p2.
                Assert.Contains("WidgetAchievementBar0/LabelMessage = Hello", shown);

                // Viewing the expired one shows the error and drops it.
                run.Run("touch WidgetAchievementBar1/ButtonView", "wait 1");
                shown = Shown(run);
                // The error replaces the message, and the inbox count falls from 2 to 1.
                Assert.Contains("popup: PopupError", shown);
                Assert.Contains("PopupInbox/LabelMessages = 1 / 1", shown);
            }
        }

        [Fact]
        public void InboxViewsDeletesAndDeletesAll()
        {
            using (GameRun run = PushReady())
            {
                // Only p1 asks for a callback ("cb": true), so only it should reach the callback
                // endpoint.
                Push(run, "OnPushMessage", "\"action\": 0, \"idPush\": \"p1\", \"title\": \"One\", \"body\": \"First\", \"cb\": true");
                Push(run, "OnPushMessage", "\"action\": 0, \"idPush\": \"p2\", \"title\": \"Two\", \"body\": \"Second\"");
                Push(run, "OnPushMessage", "\"action\": 0, \"idPush\": \"p3\", \"title\": \"Three\", \"body\": \"Third\"");
                // OpenInbox is sent straight to the scene instead of going through the corner
                // menu.
                run.Run("send NumbiesPreLobbyScene OpenInbox", "wait 1", "touch WidgetAchievementBar0/ButtonView", "wait 1");
                Assert.Contains("label: PopupSystem/LabelText = First", Shown(run));

                // Accepting the viewed message posts its callback and removes it.
                run.Run("touch PopupSystem/ButtonBuy", "wait 1");
                // The callback is a GET carrying idPush and idUser, and it is sent once the
                // message is accepted.
                Assert.True(run.WaitFor(() => Requested("GET /api/mailing/pushNotification/callback?uuid=&idPush=p1&idUser=1001")), run.Log);
                // With p1 gone, bar 0 is now "Two". Deleting it needs the PopupGeneric
                // confirmation, which leaves only "Three".
                run.Run("touch WidgetAchievementBar0/ButtonDelete", "wait 1", "touch PopupGeneric/ButtonAccept", "wait 1");
                string shown = Shown(run);
                Assert.Contains("PopupInbox/LabelMessages = 1 / 1", shown);
                Assert.Contains("WidgetAchievementBar0/LabelMessage = Three", shown);

                // Delete-all also asks for confirmation and empties the inbox: 0 / 0.
                run.Run("touch PopupInbox/ButtonDeleteAll", "wait 1", "touch PopupGeneric/ButtonAccept", "wait 1");
                Assert.Contains("PopupInbox/LabelMessages = 0 / 0", Shown(run));
            }
        }

        [Fact]
        public void EachPushActionRuns()
        {
            using (GameRun run = PushReady())
            {
                // "toast" in data shows the body in a Toast0 widget instead of a popup, and "cb"
                // still posts the callback.
                Push(run, "OnPushMessageProcessed", "\"action\": 0, \"idPush\": \"a0\", \"title\": \"Toast\", \"body\": \"Quick\", \"data\": {\"toast\": true}, \"cb\": true");
                Assert.Contains("Toast0/LayoutMessage/LabelMessage = Quick", Shown(run));
                Assert.True(run.WaitFor(() => Requested("GET /api/mailing/pushNotification/callback?uuid=&idPush=a0")), run.Log);

                // Buying goes through the store's billing (Unibill when the push names none): the item is unknown here.
                Push(run, "OnPushMessageProcessed", "\"action\": 2, \"idPush\": \"a2\", \"data\": {\"item\": \"coins1\"}");
                // The expected text is looked up through Locales with the store's error key, so
                // the test follows the game's translations.
                Assert.Contains("PopupError/LabelText = " + TaldaRio.Locales.Instance.Get(TaldaRio.StoreController.ERROR_ITEM_NOT_FOUND), Shown(run));

                Push(run, "OnPushMessageProcessed", "\"action\": 4, \"idPush\": \"a4\", \"data\": {\"url\": \"" + Backend.BaseUrl + "/api/push/action/bonus\"}");
                // Action 5 opens its URL.
                Push(run, "OnPushMessageProcessed", "\"action\": 5, \"idPush\": \"a5\", \"data\": {\"url\": \"" + Backend.BaseUrl + "/static/news.html\"}");
                // Action 6 opens the store page for the given app id.
                Push(run, "OnPushMessageProcessed", "\"action\": 6, \"idPush\": \"a6\", \"data\": {\"id\": \"com.example.other\"}");
                // Action 7 asks the game server for currency packs.
                Push(run, "OnPushMessageProcessed", "\"action\": 7, \"idPush\": \"a7\", \"data\": {\"currency\": 1}");
                // Action 3 starts a game as a guest.
                Push(run, "OnPushMessageProcessed", "\"action\": 3, \"idPush\": \"a3\"");
                Assert.True(run.WaitFor(() => Requested("POST /api/push/action/bonus")), run.Log);
                // Order and count matter: action 5's URL comes before action 6's market link (id
                // plus hl=en). Action 4 opens no URL.
                Assert.Equal(new[] { Backend.BaseUrl + "/static/news.html", "market://details?id=com.example.other&hl=en" }, StandInEngine.OpenedUrls);
                Assert.True(run.WaitFor(() => GameServer.Log.Contains("ext room.play {\"guest\":true}")), run.Log);
                // Currency 1 from the push is passed on as "ct":1, with the payment method
                // PLAYSTORE.
                Assert.Contains("ext currency.packs {\"pm\":\"PLAYSTORE\",\"ct\":1}", GameServer.Log);
            }
        }

        [Fact]
        public void OpenPopupActionOpensThePopupItNames()
        {
            using (GameRun run = PushReady())
            {
                // data.popup chooses the popup: 0 error, 1 system, 2 generic dialog (which also
                // shows the title). 9 has no popup.
                Push(run, "OnPushMessageProcessed", "\"action\": 1, \"idPush\": \"o0\", \"body\": \"As error\", \"data\": {\"popup\": 0}");
                Push(run, "OnPushMessageProcessed", "\"action\": 1, \"idPush\": \"o1\", \"body\": \"As system\", \"data\": {\"popup\": 1}");
                Push(run, "OnPushMessageProcessed", "\"action\": 1, \"idPush\": \"o2\", \"title\": \"T\", \"body\": \"As dialog\", \"data\": {\"popup\": 2}");
                Push(run, "OnPushMessageProcessed", "\"action\": 1, \"idPush\": \"o9\", \"body\": \"Unknown\", \"data\": {\"popup\": 9}");
                string shown = Shown(run);
                Assert.Contains("PopupError/LabelText = As error", shown);
                Assert.Contains("PopupSystem/LabelText = As system", shown);
                Assert.Contains("PopupGeneric/LabelDesc = As dialog", shown);
                // An unknown popup code opens nothing; it is only reported in the log.
                Assert.Contains("Can not open unknown popup '9'", run.Log);
            }
        }

        [Fact]
        public void ServerActionWithoutUrlFailsAndPostsNoCallback()
        {
            using (GameRun run = PushReady())
            {
                // s1 has no URL, so its server action fails and posts no callback even though it
                // asks for one.
                Push(run, "OnPushMessageProcessed", "\"action\": 4, \"idPush\": \"s1\", \"cb\": true");
                Push(run, "OnPushMessageProcessed", "\"action\": 4, \"idPush\": \"s2\", \"cb\": true, \"data\": {\"url\": \"" + Backend.BaseUrl + "/api/push/action/x\"}");
                // s1 was sent before s2. Once s2's callback is logged, s1 has had its turn, so its
                // absence below is meaningful.
                Assert.True(run.WaitFor(() => Requested("GET /api/mailing/pushNotification/callback?uuid=&idPush=s2")), run.Log);
                Assert.False(Requested("GET /api/mailing/pushNotification/callback?uuid=&idPush=s1"));
            }
        }

        [Fact]
        public void StartupPushIsShownFirstAndRunsOnAccept()
        {
            using (GameRun run = PushReady())
            {
                // A "startup" push is shown first as a system popup and waits for acceptance
                // instead of running its action.
                Push(run, "OnPushMessageProcessed", "\"action\": 5, \"idPush\": \"v1\", \"startup\": true, \"title\": \"News\", \"body\": \"Read the news\", \"data\": {\"url\": \"" + Backend.BaseUrl + "/static/news.html\"}");
                Assert.Contains("PopupSystem/LabelText = Read the news", Shown(run));
                // Before acceptance no URL has been opened.
                Assert.Empty(StandInEngine.OpenedUrls);
                Assert.DoesNotContain("missing implementation", run.Log);

                run.Run("touch PopupSystem/ButtonBuy", "wait 1");
                // Accepting runs the action once: exactly the one news URL.
                Assert.Equal(new[] { Backend.BaseUrl + "/static/news.html" }, StandInEngine.OpenedUrls);
            }
        }

        [Fact]
        public void GiftsFromPongAreAutoAcceptedOrFiledAndAnsweredFromInbox()
        {
            using (GameRun run = PushReady(r =>
            {
                // The gift reply: gift 1 comes from an admin, and gifts 2 and 3 are requests
                // ("rq": true) from other players.
                r.WriteData("replies/store.gifts.json", "{\"cmd\": \"store.gifts\", \"params\": {\"t\": {\"t\": \"long\", \"v\": \"$now\"}, \"gifts\": ["
                    + "{\"id\": 1, \"r\": \"give.admin\", \"m\": \"Welcome coins\"},"
                    + "{\"id\": 2, \"r\": \"give.request\", \"rq\": true, \"m\": \"A friend asks\"},"
                    + "{\"id\": 3, \"r\": \"give.request\", \"rq\": true, \"m\": \"Another asks\"}]}}");
            }))
            {
                // The server's answer to a lobby ping, with the count of gifts waiting.
                GameServer.Push("{\"cmd\": \"lobby.pong\", \"params\": {\"u\": 12, \"r\": 3, \"cg\": 3}}");
                // The admin gift is accepted with no player input ("a":true for g 1).
                Assert.True(run.WaitFor(() => GameServer.Log.Contains("ext store.actionGift {\"g\":1,\"a\":true}")), run.Log);
                run.Run("send NumbiesPreLobbyScene OpenInbox", "wait 1");
                // Only the two requests are filed: 2 / 2.
                Assert.Contains("PopupInbox/LabelMessages = 2 / 2", Shown(run));

                // The petitions are filed newest first: view accepts gift 3, delete rejects gift 2.
                run.Run("touch WidgetAchievementBar0/ButtonView", "wait 1", "touch PopupSystem/ButtonBuy", "wait 1");
                run.Run("touch WidgetAchievementBar0/ButtonDelete", "wait 1", "touch PopupGeneric/ButtonAccept", "wait 1");
                // View plus accept answers gift 3 with "a":true. Delete plus confirm answers gift
                // 2 with "a":false, and the inbox ends empty.
                Assert.Contains("ext store.actionGift {\"g\":3,\"a\":true}", GameServer.Log);
                Assert.Contains("ext store.actionGift {\"g\":2,\"a\":false}", GameServer.Log);
                Assert.Contains("PopupInbox/LabelMessages = 0 / 0", Shown(run));
            }
        }
    }
}
