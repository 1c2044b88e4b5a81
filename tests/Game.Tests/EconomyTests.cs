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
        const string Packs = "{\"cmd\": \"currency.packs\", \"params\": {\"cp\": ["
            + "{\"currencyType\": {\"t\": \"byte\", \"v\": 0}, \"amount\": 5000, \"paymentUid\": \"coins1\"},"
            + "{\"currencyType\": {\"t\": \"byte\", \"v\": 0}, \"amount\": 12000, \"discount\": {\"t\": \"short\", \"v\": 20}, \"paymentUid\": \"coins2\"}]}}";

        static void StoreData(GameRun run)
        {
            // Billing starts once a process (a static flag); each run here is a new start.
            typeof(StoreController).GetField("initialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            run.WriteData("backend/devicePayments.json", "{\"PLAYSTORE\": [\"coins1\", \"coins2\"], \"ITUNES\": []}");
        }

        // The store prefab holds its band slots under VirtualBandsList.
        static void BandSlots(GameObject go)
        {
            if (go.name == "VirtualBandsList")
            {
                new GameObject("Slot1").transform.SetParent(go.transform, false);
                new GameObject("Slot2").transform.SetParent(go.transform, false);
            }
        }

        static string Shown(GameRun run)
        {
            int from = run.Log.Length;
            run.Run("show");
            return run.Log.Substring(from);
        }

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
                Assert.Contains(GameServer.Log, l => l.StartsWith("ext lobby.collectbonus"));
                Assert.Empty(run.Host.FindActive("PopupDailyBonus"));
            }
        }

        [Fact]
        public void StoreBandsAndPurchases()
        {
            StandInEngine.PlaceholderMade += BandSlots;
            try
            {
                using (GameRun run = OpenStore(StoreData))
                {
                    // 12000 less 20% is 9600, rounded to 10000: 2,000 free.
                    Assert.Contains("LabelFreeValue = + 2,000", Shown(run));
                    string receipts = Path.Combine(run.Player, "pending_receipts.json");

                    // Unpaid: no receipt kept, nothing sent for confirmation.
                    run.Run("touch Slot2/StoreBandWidget/ButtonBuy", "wait 1");
                    Assert.False(File.Exists(receipts) && File.ReadAllText(receipts).Contains("coins1"));
                    Assert.DoesNotContain(Backend.Log.ToArray(), l => l.Contains("/confirm/"));

                    // Paid by the test: kept, sent, not confirmed, so it stays pending.
                    Unibiller.CompleteNextPurchaseForTest("{\"json\": \"{\\\"productId\\\": \\\"coins1\\\"}\", \"signature\": \"sig\"}");
                    GameServer.Push(Packs);
                    run.Run("wait 1", "touch Slot2/StoreBandWidget/ButtonBuy");
                    Assert.True(run.WaitFor(() => Backend.Log.ToArray().Any(l => l.StartsWith("POST /api/payment/android/") && l.Contains("/confirm/1001"))), run.Log);
                    run.Run("wait 1");
                    Assert.Contains("coins1", File.ReadAllText(receipts));

                    // The pending receipt blocks a second purchase of the same item.
                    GameServer.Push(Packs);
                    run.Run("wait 1", "touch Slot2/StoreBandWidget/ButtonBuy", "wait 1");
                    Assert.Contains("purchasependingreceiptforitem", Shown(run).ToLowerInvariant());
                }
            }
            finally
            {
                StandInEngine.PlaceholderMade -= BandSlots;
            }
        }

        [Fact]
        public void ExpiredReceiptIsDroppedAndOnlyTheFreshOneIsSentAtLogin()
        {
            Func<string, long, string> receipt = (id, date) => "{\"receipt\": \"" + Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"json\": \"{}\", \"signature\": \"s\"}"))
                + "\", \"id\": \"" + id + "\", \"uuid\": \"" + id + "\", \"userId\": 1001, \"purchaseDate\": " + date + ", \"attempts\": 0, \"lastError\": \"\"}";
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            long old = DateTimeOffset.UtcNow.AddDays(-30).ToUnixTimeMilliseconds();
            using (GameRun run = new GameRun(r =>
            {
                StoreData(r);
                Directory.CreateDirectory(r.Player);
                File.WriteAllText(Path.Combine(r.Player, "pending_receipts.json"), "{\"receipts\": [" + receipt("coins1", old) + ", " + receipt("coins2", now) + "]}");
            }))
            {
                run.LogIn();
                Assert.True(run.WaitFor(() => Backend.Log.ToArray().Any(l => l.Contains("/confirm/"))), run.Log);
                run.Run("wait 2");
                Assert.Single(Backend.Log.ToArray(), l => l.Contains("/confirm/"));
            }
        }

        [Fact]
        public void UnknownBenefitDescriptionIsUnknown()
        {
            SFSObject obj = SFSObject.NewInstance();
            obj.PutUtfString("de", "lobby.something.new");
            Assert.Equal(Benefit.BenefitDesc.Unkown, new Benefit(obj).Description);
        }
    }
}
