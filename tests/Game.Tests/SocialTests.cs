using System.Linq;
using Servers;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SocialTests
    {
        const string Friend2002 = "{\"relationship\": {\"friend\": {\"id\": 2002, \"nickname\": \"Bea\"}}, \"server\": {\"id\": 1}, \"videoGame\": {\"id\": 2}}";

        // Labels of active objects whose path ends with that name.
        static string[] Labels(string name)
        {
            return Object.FindObjectsOfType<tk2dTextMesh>().Where(l => l.gameObject.activeInHierarchy && l.gameObject.name == name).Select(l => l.text).ToArray();
        }

        // The prefab's page slots (the unwritten prefab holds them): children of a list placeholder.
        static void Slots(string prefab, string list, int count)
        {
            GameObject go = (GameObject)Resources.Load(prefab);
            for (int i = 0; i < count; i++)
            {
                go.transform.Find(list + "/Slot" + i);
            }
        }

        [Fact]
        public void RankingFromServerShowsRowsWithWeekAndTotalPoints()
        {
            using (GameRun run = new GameRun())
            {
                run.LogIn();
                Slots("Prefabs/Popups/PopupRanking", "VirtualPlayersList", 3);
                GameServer.Push("{\"cmd\": \"ranking.ranking\", \"params\": {\"rt\": {\"t\": \"array\", \"v\": [" +
                    "{\"t\": \"array\", \"v\": [{\"t\": \"long\", \"v\": 5}, \"Ann\", 0, 120, 3, {\"t\": \"long\", \"v\": 900}, {\"t\": \"long\", \"v\": 2001}]}]}}}");
                Assert.True(run.WaitFor(() => Labels("LabelName").Contains("Ann")), run.Log);
                Assert.Equal(new[] { "120 XP" }, Labels("LabelWeekExp"));
                Assert.Equal(new[] { "900 XP" }, Labels("LabelTotalExp"));
            }
        }

        [Fact]
        public void LevelUpShowsFriendsOneLevelBelowAndAbove()
        {
            using (GameRun run = new GameRun())
            {
                run.LogIn();
                GameServer.Push("{\"cmd\": \"lobby.listfriends\", \"params\": {\"f\": [" +
                    "{\"id\": {\"t\": \"long\", \"v\": 3001}, \"nickname\": \"Low\", \"p\": {\"t\": \"long[]\", \"v\": [10, 4, 500]}}," +
                    "{\"id\": {\"t\": \"long\", \"v\": 3002}, \"nickname\": \"High\", \"p\": {\"t\": \"long[]\", \"v\": [20, 6, 700]}}]}}");
                run.Run("wait 1");
                GameServer.Push("{\"cmd\": \"lobby.levelUp\", \"params\": {\"l\": 5}}");
                Assert.True(run.WaitFor(() => Labels("LabelLevel").Contains("5") && Labels("LabelUserAfterNick").Contains("High")), run.Log);
                Assert.Equal(new[] { "Low" }, Labels("LabelUserBeforeNick"));
                Assert.Equal(new[] { "6" }, Labels("LabelUserAfterLevel"));
            }
        }

        [Fact]
        public void OwnProfileShowsStatsAndRatios()
        {
            using (GameRun run = new GameRun())
            {
                run.LogIn();
                GameServer.Push("{\"cmd\": \"lobby.profile\", \"params\": {\"id\": {\"t\": \"long\", \"v\": 1001}, \"n\": \"Tester\", " +
                    "\"p\": {\"t\": \"long[]\", \"v\": [1500, 7]}, \"c\": {\"t\": \"long\", \"v\": 2500}, \"a\": {\"t\": \"int[]\", \"v\": [3, 40]}, " +
                    "\"g\": {\"t\": \"int[]\", \"v\": [20, 5]}, \"wg\": {\"t\": \"int[]\", \"v\": [4, 1]}}}");
                Assert.True(run.WaitFor(() => Labels("LabelUserName").Contains("Tester")), run.Log);
                Assert.Equal(new[] { "7" }, Labels("LabelLevel"));
                Assert.Equal(new[] { "20" }, Labels("LabelPlayedNumber"));
                Assert.Equal(new[] { "25%" }, Labels("LabelVictoryNumber"));
                Assert.Equal(new[] { "25%" }, Labels("LabelWeeklyVictoryNumber"));
            }
        }

        [Fact]
        public void FriendComingOnlineIsCountedConnected()
        {
            using (GameRun run = new GameRun(r =>
            {
                r.WriteData("backend/social/friends.json", "{\"friends\": [" + Friend2002.Replace("\"server\": {\"id\": 1}, ", "") + "]}");
                r.WriteData("backend/social/friends/2002.json", Friend2002);
            }))
            {
                run.LogIn();
                Assert.True(run.WaitFor(() => Backend.Log.Any(l => l.StartsWith("GET /api/social/friends?"))), run.Log);
                run.Run("wait 1");
                GameServer.Push("{\"cmd\": \"friend.online\", \"params\": {\"idUser\": {\"t\": \"long\", \"v\": 2002}}}");
                // The toast itself needs the ToastManager prefab (its pool), which no placeholder holds.
                Assert.True(run.WaitFor(() => TaldaRio.GameClient.Instance.FriendsConnected != null && TaldaRio.GameClient.Instance.FriendsConnected.ContainsKey(2002)), run.Log);
                Assert.Contains(Backend.Log, l => l.StartsWith("GET /api/social/friends/2002?"));
            }
        }
    }
}
