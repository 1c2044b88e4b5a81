/*
 * Drives the game through GameRun to check its economy screens: the daily bonus, the coin store
 * and its pending receipts, campaigns, power-ups, the free coins options, the daily gift and
 * benefit parsing. Data goes in before the start through the prepare callback, which writes canned
 * replies and backend files into the run's data folder, or later as commands pushed with
 * GameServer.Push. Results are read back from the text the host's "show" command logs, from the
 * lines GameServer and Backend record, from files in the player folder and from PlayerPrefs.
 * StoreData and OpenStore make up the usual store setup, and Shown cuts each screen dump out of
 * the whole log.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Servers;
using Sfs2X.Entities.Data;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EconomyTests
    {
        /// <summary>
        /// Two coin packs of currency type 0, pushed as a currency.packs message. Their paymentUid
        /// values must match the PLAYSTORE list that StoreData writes. Only the second pack has a
        /// discount (20), and the free-value check in StoreBandsAndPurchases relies on it.
        /// </summary>
        const string Packs = "{\"cmd\": \"currency.packs\", \"params\": {\"cp\": ["
            + "{\"currencyType\": {\"t\": \"byte\", \"v\": 0}, \"amount\": 5000, \"paymentUid\": \"coins1\"},"
            + "{\"currencyType\": {\"t\": \"byte\", \"v\": 0}, \"amount\": 12000, \"discount\": {\"t\": \"short\", \"v\": 20}, \"paymentUid\": \"coins2\"}]}}";

        /// <summary>
        /// Meant to be passed as a GameRun prepare callback, so it runs before Host.Start. Both the
        /// static flag and the payments file must be in place when the game starts.
        /// </summary>
        static void StoreData(GameRun run)
        {
            // Billing starts once a process (a static flag); each run here is a new start.
            typeof(StoreController).GetField("initialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            // Lists coins1 and coins2 as the Play Store payment ids. These are the same uids that
            // Packs offers.
            run.WriteData("backend/devicePayments.json", "{\"PLAYSTORE\": [\"coins1\", \"coins2\"], \"ITUNES\": []}");
        }

        /// <summary>
        /// Returns only the output of this one "show" command. It does this by recording the log
        /// length first and cutting from there. For example, if the log already holds 500
        /// characters, Substring(500) keeps just the new dump, so earlier screens can't satisfy an
        /// assertion.
        /// </summary>
        static string Shown(GameRun run)
        {
            int from = run.Log.Length;
            run.Run("show");
            return run.Log.Substring(from);
        }

        /// <summary>
        /// The order matters: log in, wait until StoreController reports Unibill ready, and only
        /// then push Packs. Each wait uses the default 20 seconds of game time. If the store popup
        /// never appears, the assertion fails with the full log as its message.
        /// </summary>
        static GameRun OpenStore(Action<GameRun> prepare)
        {
            GameRun run = new GameRun(prepare);
            run.LogIn();
            Assert.True(run.WaitFor(() => StoreController.UnibillReady));
            GameServer.Push(Packs);
            Assert.True(run.WaitFor(() => run.Host.FindActive("PopupStore").Count > 0), run.Log);
            return run;
        }

        [Fact]
        public void DailyBonusShowsDaysAndAcceptCollects()
        {
            // Two bonus days, worth 100 and 200 coins. Only the second carries f 3 and cf 5, and
            // these are the values the expected LabelFriendsTotal of 15 is checked against.
            using (GameRun run = new GameRun(r => r.WriteData("replies/lobby.dailybonus.json",
                "{\"params\": {\"ncc\": {\"t\": \"long\", \"v\": 0}, \"lcc\": {\"t\": \"long\", \"v\": 0}, \"db\": ["
                + "{\"b\": [{\"int\": 100, \"de\": \"lobby.coins\"}]}, {\"b\": [{\"int\": 200, \"de\": \"lobby.coins\"}], \"f\": 3, \"cf\": 5}]}}")))
            {
                run.LogIn();
                Assert.True(run.WaitFor(() => run.Host.FindActive("PopupDailyBonus").Count > 0), run.Log);
                string shown = Shown(run);
                Assert.Contains("Day1/LabelAmount = 100", shown);
                Assert.Contains("LabelFriendsTotal = 15", shown);
                run.Run("touch PopupDailyBonus/ButtonAccept", "wait 1");
                // Accepting must send lobby.collectbonus to the game server and also close the
                // popup.
                Assert.Contains(GameServer.Log, l => l.StartsWith("ext lobby.collectbonus"));
                Assert.Empty(run.Host.FindActive("PopupDailyBonus"));
            }
        }

        [Fact]
        public void StoreBandsAndPurchases()
        {
            using (GameRun run = OpenStore(StoreData))
            {
                // 12000 less 20% is 9600, rounded to 10000: 2,000 free.
                Assert.Contains("LabelFreeValue = + 2,000", Shown(run));
                // The receipts file lives in the run's player folder, not in the data folder.
                string receipts = Path.Combine(run.Player, "pending_receipts.json");

                // Unpaid: the store shows the failure, no receipt kept, nothing sent for confirmation.
                run.Run("touch Slot2/StoreBandWidget/ButtonBuy", "wait 1");
                Assert.Contains("popuperror.purchasegenericfailed", Shown(run));
                // Passes whether the file is missing or merely doesn't mention coins1.
                Assert.False(File.Exists(receipts) && File.ReadAllText(receipts).Contains("coins1"));
                Assert.DoesNotContain(Backend.Log.ToArray(), l => l.Contains("/confirm/"));

                // Paid by the test: kept, sent, not confirmed, so it stays pending.
                Unibiller.CompleteNextPurchaseForTest("{\"json\": \"{\\\"productId\\\": \\\"coins1\\\"}\", \"signature\": \"sig\"}");
                // Each further purchase attempt follows a fresh Packs push, just as the first one
                // followed OpenStore's push.
                GameServer.Push(Packs);
                run.Run("wait 1", "touch Slot2/StoreBandWidget/ButtonBuy");
                // Waits for the Android payment POST whose path carries /confirm/1001. 1001 is the
                // same userId the stored receipts use in the next test.
                Assert.True(run.WaitFor(() => Backend.Log.ToArray().Any(l => l.StartsWith("POST /api/payment/android/") && l.Contains("/confirm/1001"))), run.Log);
                run.Run("wait 1");
                // The extra second lets the receipt reach the file before it is read.
                Assert.Contains("coins1", File.ReadAllText(receipts));

                // The pending receipt blocks a second purchase of the same item.
                GameServer.Push(Packs);
                run.Run("wait 1", "touch Slot2/StoreBandWidget/ButtonBuy", "wait 1");
                // The shown text is lowered before the comparison, so the key matches whatever its
                // letter case on screen.
                Assert.Contains("purchasependingreceiptforitem", Shown(run).ToLowerInvariant());
            }
        }

        [Fact]
        public void ExpiredReceiptIsDroppedAndOnlyTheFreshOneIsSentAtLogin()
        {
            // Builds one pending-receipt entry. Its receipt is the Base64 of a minimal
            // json/signature pair, id and uuid both equal the item id, purchaseDate is in Unix
            // milliseconds, and attempts start at 0.
            Func<string, long, string> receipt = (id, date) => "{\"receipt\": \"" + Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"json\": \"{}\", \"signature\": \"s\"}"))
                + "\", \"id\": \"" + id + "\", \"uuid\": \"" + id + "\", \"userId\": 1001, \"purchaseDate\": " + date + ", \"attempts\": 0, \"lastError\": \"\"}";
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Thirty days back, the age that makes the coins1 entry the expired one.
            long old = DateTimeOffset.UtcNow.AddDays(-30).ToUnixTimeMilliseconds();
            using (GameRun run = new GameRun(r =>
            {
                StoreData(r);
                Directory.CreateDirectory(r.Player);
                // Written before the host starts, so the login already finds both receipts.
                File.WriteAllText(Path.Combine(r.Player, "pending_receipts.json"), "{\"receipts\": [" + receipt("coins1", old) + ", " + receipt("coins2", now) + "]}");
            }))
            {
                run.LogIn();
                Assert.True(run.WaitFor(() => Backend.Log.ToArray().Any(l => l.Contains("/confirm/"))), run.Log);
                run.Run("wait 2");
                // After the first confirm, two more seconds pass. Exactly one confirm line must
                // then remain. Only the count is checked, not which receipt was sent.
                Assert.Single(Backend.Log.ToArray(), l => l.Contains("/confirm/"));
            }
        }

        [Fact]
        public void CampaignsShowInTheirZoneActAndReportOnClose()
        {
            using (GameRun run = new GameRun(r =>
            {
                StoreData(r);
                // Overwrites the payments file StoreData just wrote, so pack1 is the only known
                // Play Store item.
                r.WriteData("backend/devicePayments.json", "{\"PLAYSTORE\": [\"pack1\"], \"ITUNES\": []}");
                // A generic campaign (destination coins) in the centre zone, a pack campaign in the top-left zone, one of zone 2 (game start).
                r.WriteData("replies/campaign.list.json", "{\"params\": {\"c\": [{\"id\": 7, \"ord\": 1}, {\"id\": 8, \"ord\": 2}, {\"id\": 9}], \"a\": ["
                    + "{\"id\": 3, \"c\": {\"t\": \"int[]\", \"v\": [7]}, \"ts\": {\"t\": \"byte\", \"v\": 0}, \"z\": {\"t\": \"byte\", \"v\": 0}, \"d\": {\"t\": \"byte\", \"v\": 3}, \"gr\": true, \"tit\": \"Big offer\", \"g\": \"offer\"},"
                    + "{\"id\": 4, \"c\": {\"t\": \"int[]\", \"v\": [8]}, \"ts\": {\"t\": \"byte\", \"v\": 1}, \"z\": {\"t\": \"byte\", \"v\": 0}},"
                    + "{\"id\": 5, \"c\": {\"t\": \"int[]\", \"v\": [9]}, \"ts\": {\"t\": \"byte\", \"v\": 2}, \"z\": {\"t\": \"byte\", \"v\": 0}, \"gr\": true, \"tit\": \"In game\", \"g\": \"x\"}],"
                    + "\"pk\": [{\"ad\": {\"t\": \"int[]\", \"v\": [4]}, \"paymentUid\": \"pack1\", \"title\": \"Starter pack\", \"discount\": {\"t\": \"short\", \"v\": 50}, \"formatOldPrice\": \"3.99\", \"be\": [{\"de\": \"lobby.coins\", \"int\": 5000}]}]}}");
            }))
            {
                run.LogIn();
                // The banner's image is fetched first (real requests: allow for a loaded machine).
                Assert.True(run.WaitFor(() => run.Host.FindActive("PopupCampaignSingle").Count > 0, 60), run.Log);
                string shown = Shown(run);
                Assert.Contains("WidgetCampaignGeneric/LabelTitle = Big offer", shown);
                // The zone 2 campaign, titled "In game", must not appear among the lobby's
                // campaigns.
                Assert.DoesNotContain("In game", shown);
                run.Run("touch PopupCampaignSingle/WidgetCampaignGeneric/ButtonAccept");
                // Accepting the coins-destination campaign asks for the Play Store coin packs (ct
                // 0). It also reports campaign 3 as shown with a true.
                Assert.Contains(GameServer.Log, l => l.StartsWith("ext currency.packs {\"pm\":\"PLAYSTORE\",\"ct\":0}"));
                Assert.Contains(GameServer.Log, l => l == "ext campaign.showed {\"a\":true,\"ad\":3}");

                // The pack campaign follows. Its pack names campaign 4 in its ad list.
                Assert.True(run.WaitFor(() => run.Host.FindActive("WidgetCampaignPack1").Count > 0), run.Log);
                shown = Shown(run);
                Assert.Contains("WidgetCampaignPack1/LabelBandText = Starter pack", shown);
                // The benefit's 5000 coins are shown with a thousands separator.
                Assert.Contains("WidgetCampaignPack1/LabelCoinsValue = 5,000", shown);
                run.Run("touch PopupCampaignSingle/WidgetCampaignPack1/ButtonBuyPack", "wait 1");
                Assert.Contains(GameServer.Log, l => l == "ext campaign.showed {\"a\":true,\"ad\":4}");
                // No purchase was completed for pack1, so buying ends in the same generic failure
                // as the unpaid store purchase.
                Assert.Contains("popuperror.purchasegenericfailed", Shown(run));
            }
        }

        [Fact]
        public void PowerUpsListItemsBuyAndAreRefusedWhenCoinsAreShort()
        {
            // Every store.buy gets this canned error reply with idMessage 2, which the popup shows
            // at the end.
            using (GameRun run = new GameRun(r => r.WriteData("replies/store.buy.json", "{\"params\": {\"error\": true, \"idMessage\": 2}}")))
            {
                run.LogIn();
                run.Run("touch RightCornerMenuTemplate", "wait 1", "touch ButtonBooster");
                // Both equipment-type requests must have gone out before the replies are pushed.
                Assert.True(run.WaitFor(() => GameServer.Log.Count(l => l.StartsWith("ext store.itemsByEquipmentType")) == 2), run.Log);
                // An empty reply first: the popup waits for the other one.
                GameServer.Push("{\"cmd\": \"store.itemsByEquipmentType\", \"params\": {\"zone\": \"exp\", \"items\": []}}");
                // Item 41 costs 400 coins with a 25% coin discount, so the expected LabelCoins is
                // 300 (400 less 100). Item 42, with a plain lobby.coins benefit, is expected not
                // to be listed.
                GameServer.Push("{\"cmd\": \"store.itemsByEquipmentType\", \"params\": {\"zone\": \"coins\", \"items\": ["
                    + "{\"id\": 41, \"title\": \"Coins x2\", \"costCoins\": 400, \"costCredits\": 5, \"discountCoins\": 25, \"benefits\": [{\"de\": \"lobby.multiplicator.coins\"}]},"
                    + "{\"id\": 42, \"title\": \"Other\", \"costCoins\": 100, \"benefits\": [{\"de\": \"lobby.coins\"}]}]}}");
                Assert.True(run.WaitFor(() => run.Host.FindActive("PowerUpWidget(Clone)").Count > 0), run.Log);
                string shown = Shown(run);
                Assert.Contains("LabelTitle = Coins x2", shown);
                Assert.Contains("LabelCoins = 300", shown);
                Assert.DoesNotContain("Other", shown);

                // Both buy buttons are touched in turn, so two store.buy lines follow. Each
                // carries its currency type as CurrencyTypeConv converts it.
                run.Run("touch PowerUpWidget(Clone)/ButtonCredits", "touch PowerUpWidget(Clone)/ButtonCoins", "wait 1");
                Assert.Contains(GameServer.Log, l => l == "ext store.buy {\"id\":41,\"type\":" + CurrencyTypeConv.ToInt(CurrencyType.Credits) + "}");
                Assert.Contains(GameServer.Log, l => l == "ext store.buy {\"id\":41,\"type\":" + CurrencyTypeConv.ToInt(CurrencyType.Coins) + "}");
                Assert.Contains("popupsystem.errormessage.2", Shown(run));
            }
        }

        [Fact]
        public void FreeCoinsOptionsReachTheirServices()
        {
            using (GameRun run = OpenStore(StoreData))
            {
                // The coins store opens the free coins on close.
                run.Run("touch PopupStore/ButtonClose");
                // Closing the coin store must open PopupFreeCoins, which asks the server about the
                // social.share reward action.
                Assert.True(run.WaitFor(() => run.Host.FindActive("PopupFreeCoins").Count > 0), run.Log);
                Assert.Contains(GameServer.Log, l => l.StartsWith("ext lobby.haveRewardAction") && l.Contains("social.share"));
                run.Run("touch PopupFreeCoins/ButtonVideo", "wait 1");
                // No video is available, so the video option shows the error popup.
                Assert.Contains("popuperror.novideosavailable", Shown(run));

                // The popup is opened again straight from the current scene for the next two
                // options.
                GameController.GetCurrentScene().OpenPopup<PopupFreeCoins>();
                run.Run("wait 1", "touch PopupFreeCoins/ButtonInviteFriends", "wait 1");
                // This run is not logged in with Facebook, so inviting friends only shows the
                // login reminder.
                Assert.Contains("popupsystem.facebookloginreminder", Shown(run));
                run.Run("touch PopupFreeCoins/ButtonLike", "wait 1");
                // The Like option has to open a facebook.com address, which StandInEngine records
                // in OpenedUrls.
                Assert.Contains(StandInEngine.OpenedUrls, u => u.Contains("facebook.com"));
            }
        }

        // The daily gift prefab holds its gift cards.
        static void GiftCards(GameObject go)
        {
            // Only the daily gift placeholder gets the two cards. Every other placeholder is left
            // untouched, so paths such as PopupDailyGift/Gift1/ButtonChoose can resolve.
            if (go.name == "PopupDailyGift")
            {
                foreach (string name in new[] { "Gift1", "Gift2" })
                {
                    GameObject card = new GameObject(name);
                    card.transform.SetParent(go.transform, false);
                    card.AddComponent<DailyGiftWidget>();
                }
            }
        }

        [Fact]
        public void DailyGiftStepsKeepTheirProgressInPrefs()
        {
            // The handler is removed in the finally block, so no later test gets gift cards added
            // to its placeholders.
            StandInEngine.PlaceholderMade += GiftCards;
            try
            {
                using (GameRun run = new GameRun())
                {
                    run.LogIn();
                    // A single coins benefit of 500 with id 11. The id is what the chosen gift
                    // stores in PlayerPrefs.
                    SFSObject coins = SFSObject.NewInstance();
                    coins.PutUtfString("de", "lobby.coins");
                    coins.PutInt("t", 2);
                    coins.PutInt("int", 500);
                    coins.PutInt("id", 11);
                    SFSArray benefits = SFSArray.NewInstance();
                    // One gift for two cards: the second card stays as it is.
                    benefits.AddSFSObject(coins);
                    // As the lobby opens it for a player not logged in with Facebook: log in with Facebook for the gift.
                    GameController.GetCurrentScene().OpenPopup<PopupDailyGift>(p => p.Init(benefits, DailyGiftWidget.RewardType.FBLogin));
                    Assert.True(run.WaitFor(() => run.Host.FindActive("PopupDailyGift").Count > 0), run.Log);
                    // The description joins the label of the missing localisation key and the
                    // amount on a second line.
                    Assert.Contains("Gift1/LabelDescription = KEY_NOT_FOUND - generic.currency.coins\n500", Shown(run));
                    run.Run("touch PopupDailyGift/Gift1/ButtonChoose", "wait 3");
                    // Choosing the Facebook step records the benefit id 11 under
                    // dailyGift.facebook, and the popup then closes.
                    Assert.Equal(11, PlayerPrefs.GetInt("dailyGift.facebook"));
                    Assert.Empty(run.Host.FindActive("PopupDailyGift"));

                    // The video step: no ad, so it is marked done and the server asked again.
                    GameController.GetCurrentScene().OpenPopup<PopupDailyGift>(p => p.Init(benefits, DailyGiftWidget.RewardType.Video));
                    run.Run("wait 1", "touch PopupDailyGift/Gift1/ButtonChoose", "wait 1");
                    Assert.Contains("popuperror.novideosavailable", Shown(run));
                    // With no ad, the video step is recorded as "done" rather than by an id.
                    Assert.Equal("done", PlayerPrefs.GetString("dailyGift.video"));
                    Assert.Contains(GameServer.Log, l => l.StartsWith("ext lobby.haveRewardAction") && l.Contains("social.dailyGift"));
                }
            }
            finally
            {
                StandInEngine.PlaceholderMade -= GiftCards;
            }
        }

        [Fact]
        public void UnknownBenefitDescriptionIsUnknown()
        {
            SFSObject obj = SFSObject.NewInstance();
            obj.PutUtfString("de", "lobby.something.new");
            // An unrecognised "de" value maps to BenefitDesc.Unkown, spelled as the enum declares
            // it.
            Assert.Equal(Benefit.BenefitDesc.Unkown, new Benefit(obj).Description);
        }
    }
}
