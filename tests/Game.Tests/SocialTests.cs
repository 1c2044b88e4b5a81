/*
 * Drives the lobby's social features through a logged-in GameRun. Data files are written before
 * start through the prepare callback, and server messages are sent with GameServer.Push. Results
 * are read from active tk2dTextMesh labels via Labels, from the game-server and backend logs, and
 * from FB.AppRequests and StandInEngine.OpenedUrls. Builders create the JSON messages (friend
 * relation, own profile, achievements, chat lines), and Globals and FacebookUser patch shared data
 * files by string replacement. FacebookFriends logs in through the Facebook button instead of
 * LogIn. Tests cover ranking, level-up, profile stats, friends, achievements, chat, nickname
 * change, invites, challenges, welcome, more games and the rate popup.
 */
using System.IO;
using System.Linq;
using Servers;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SocialTests
    {
        /// <summary>
        /// Friend 2002 sits on server 1 here. Tests remove the exact text "\"server\": {\"id\": 1},
        /// " or replace "\"Bea\"" in it, so those fragments must stay as they are.
        /// </summary>
        const string Friend2002 = "{\"relationship\": {\"friend\": {\"id\": 2002, \"nickname\": \"Bea\"}}, \"server\": {\"id\": 1}, \"videoGame\": {\"id\": 2}}";

        // Labels of active objects whose path ends with that name.
        static string[] Labels(string name)
        {
            // Matches on the object's own name, so same-named labels under different parents are
            // all returned. Their order is whatever FindObjectsOfType gives, which is why several
            // tests sort before comparing.
            return Object.FindObjectsOfType<tk2dTextMesh>().Where(l => l.gameObject.activeInHierarchy && l.gameObject.name == name).Select(l => l.text).ToArray();
        }

        /// <summary>
        /// The id is 1001, the logged-in test user, so the profile is treated as the player's own.
        /// The Facebook tests replace 1001 with 1002.
        /// </summary>
        const string OwnProfile = "{\"cmd\": \"lobby.profile\", \"params\": {\"id\": {\"t\": \"long\", \"v\": 1001}, \"n\": \"Tester\", " +
            "\"p\": {\"t\": \"long[]\", \"v\": [1500, 7]}, \"c\": {\"t\": \"long\", \"v\": 2500}, \"a\": {\"t\": \"int[]\", \"v\": [1, 3]}, " +
            "\"g\": {\"t\": \"int[]\", \"v\": [20, 5]}, \"wg\": {\"t\": \"int[]\", \"v\": [4, 1]}}}";

        static string Achievement(string id, string category, string type, bool achieved)
        {
            // Every achievement is worth 10 points and has empty description and image. Only id,
            // category, type and achieved vary.
            return "{\"id\": \"" + id + "\", \"title\": \"Title " + id + "\", \"description\": \"\", \"category\": \"" + category + "\", \"image\": \"\", " +
                "\"points\": 10, \"t\": \"" + type + "\", \"achieved\": " + (achieved ? "true" : "false") + "}";
        }

        // A lobby chat message: text, locale, then the sender (name at 1, id at 6).
        static string Chat(string text, string locale, string sender, long id)
        {
            return "{\"cmd\": \"lobby.message\", \"params\": {\"z\": \"LOBBY\", \"d\": [\"" + text + "\", \"" + locale + "\", 0, 0, " +
                "[\"\", \"" + sender + "\", 0, 0, 0, 0, {\"t\": \"long\", \"v\": " + id + "}], []]}}";
        }

        [Fact]
        public void RankingFromServerShowsRowsWithWeekAndTotalPoints()
        {
            using (GameRun run = new GameRun())
            {
                run.LogIn();
                // One ranking row as a typed array. The test expects 120 to show as the week's
                // points and 900 as the total.
                GameServer.Push("{\"cmd\": \"ranking.ranking\", \"params\": {\"rt\": {\"t\": \"array\", \"v\": [" +
                    "{\"t\": \"array\", \"v\": [{\"t\": \"long\", \"v\": 5}, \"Ann\", 0, 120, 3, {\"t\": \"long\", \"v\": 900}, {\"t\": \"long\", \"v\": 2001}]}]}}}");
                Assert.True(run.WaitFor(() => Labels("LabelName").Contains("Ann")), run.Log);
                // Points are shown with an " XP" suffix, one label per row.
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
                // The second entry of each friend's p array is taken as the level: 4 for the first
                // friend and 6 for the second.
                GameServer.Push("{\"cmd\": \"lobby.listfriends\", \"params\": {\"f\": [" +
                    "{\"id\": {\"t\": \"long\", \"v\": 3001}, \"nickname\": \"Low\", \"p\": {\"t\": \"long[]\", \"v\": [10, 4, 500]}}," +
                    "{\"id\": {\"t\": \"long\", \"v\": 3002}, \"nickname\": \"High\", \"p\": {\"t\": \"long[]\", \"v\": [20, 6, 700]}}]}}");
                // The friend list is given a second to be handled before the level-up uses it.
                run.Run("wait 1");
                GameServer.Push("{\"cmd\": \"lobby.levelUp\", \"params\": {\"l\": 5}}");
                // Reaching level 5 shows the nearest friends one level below (4) and above (6).
                // The wait covers both labels because they may appear at different frames.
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
                // The level 7 comes from the second entry of p.
                Assert.Equal(new[] { "7" }, Labels("LabelLevel"));
                // Played is the first entry of g: 20.
                Assert.Equal(new[] { "20" }, Labels("LabelPlayedNumber"));
                // Victory ratio = second entry of g / first = 5 / 20 = 25%. The a array does not
                // enter into it.
                Assert.Equal(new[] { "25%" }, Labels("LabelVictoryNumber"));
                // The weekly ratio uses wg the same way: 1 / 4 = 25%.
                Assert.Equal(new[] { "25%" }, Labels("LabelWeeklyVictoryNumber"));
            }
        }

        [Fact]
        public void FriendComingOnlineIsCountedConnected()
        {
            using (GameRun run = new GameRun(r =>
            {
                // In the friends list, 2002 has no server, so it starts offline. Its own file
                // keeps server 1 for the fetch made when it comes online.
                r.WriteData("backend/social/friends.json", "{\"friends\": [" + Friend2002.Replace("\"server\": {\"id\": 1}, ", "") + "]}");
                r.WriteData("backend/social/friends/2002.json", Friend2002);
            }))
            {
                run.LogIn();
                // The list must be loaded before the online notice, or the game would not know
                // 2002 as a friend.
                Assert.True(run.WaitFor(() => Backend.Log.Any(l => l.StartsWith("GET /api/social/friends?"))), run.Log);
                run.Run("wait 1");
                GameServer.Push("{\"cmd\": \"friend.online\", \"params\": {\"idUser\": {\"t\": \"long\", \"v\": 2002}}}");
                // FriendsConnected is checked for null first, because it may not exist until the
                // first friend connects.
                Assert.True(run.WaitFor(() => TaldaRio.GameClient.Instance.FriendsConnected != null && TaldaRio.GameClient.Instance.FriendsConnected.ContainsKey(2002)), run.Log);
                // Coming online makes the game fetch that friend's record from the backend.
                Assert.Contains(Backend.Log, l => l.StartsWith("GET /api/social/friends/2002?"));
            }
        }
        [Fact]
        public void FriendsButtonShowsTheBackendFriendsAsBarsAndATapClosesThePanel()
        {
            // Adds a realName, which the friend bar shows instead of the nickname.
            using (GameRun run = new GameRun(r => r.WriteData("backend/social/friends.json", "{\"friends\": [" +
                Friend2002.Replace("\"Bea\"", "\"Bea\", \"realName\": \"Bea Smith\"") + "]}")))
            {
                run.LogIn();
                Assert.True(run.WaitFor(() => Backend.Log.Any(l => l.StartsWith("GET /api/social/friends?"))), run.Log);
                run.Run("wait 1", "touch LeftCornerMenuTemplate", "wait 1", "touch ButtonFriends", "wait 1");
                Assert.Equal(new[] { "Bea Smith" }, Labels("LabelRealName"));
                WidgetFriendList panel = Object.FindObjectOfType<WidgetFriendList>();
                // CheckInputs is true while the panel is open; a tap anywhere closes it, and then
                // it is false.
                Assert.True(panel.CheckInputs());
                run.Run("tap", "wait 1");
                Assert.False(panel.CheckInputs());
            }
        }

        [Fact]
        public void AchievementsOfProfileShowBarsByCategoryAndNewOneToasts()
        {
            // Three achievements, one achieved, in two categories. This should give "1 / 3" and
            // two category bars.
            using (GameRun run = new GameRun(r => r.WriteData("replies/lobby.achievedAchievements.json", "{\"params\": {\"a\": [" +
                Achievement("a1", "Games", "A", true) + "," + Achievement("a2", "Games", "A", false) + "," + Achievement("b1", "Social", "B", false) + "]}}")))
            {
                run.LogIn();
                run.Run("wait 1");
                GameServer.Push(OwnProfile);
                // The achievements button is only touched after the own profile has arrived.
                run.Run("wait 1", "touch ButtonAchievements");
                Assert.True(run.WaitFor(() => Labels("LabelCategoryName").Length == 2), run.Log);
                // The list is requested for the profile's user id.
                Assert.Contains("ext lobby.achievedAchievements {\"id\":1001}", GameServer.Log);
                Assert.Equal(new[] { "1 / 3" }, Labels("LabelAchievements"));
                Assert.Equal(new[] { "Games", "Social" }, Labels("LabelCategoryName").OrderBy(l => l));
                // A newly earned achievement pushed by the server shows its title in a toast.
                GameServer.Push("{\"cmd\": \"lobby.achievement\", \"params\": " + Achievement("c1", "Games", "B", true) + "}");
                Assert.True(run.WaitFor(() => Labels("LabelAchievementName").Contains("Title c1")), run.Log);
            }
        }

        [Fact]
        public void LobbyChatSendsShowsOwnLocaleCountsUnreadAndReports()
        {
            // The reply holds three lines: the player's own echo, a line in another locale, and an
            // English line from a friend.
            using (GameRun run = new GameRun(r => r.WriteData("replies/lobby.message.json", "[" + Chat("hello", "en", "Tester", 1001) + "," +
                Chat("hola", "es", "Pepe", 3003) + "," + Chat("hi Tester", "en", "Bea", 2002) + "]")))
            {
                run.LogIn();
                run.Run("wait 1");
                run.Run("touch ChatRollButton", "wait 1", "touch ChatInputField", "type ChatInputField hello");
                Assert.True(run.WaitFor(() => Labels("ChatMessageLabel").Contains("hi Tester")), run.Log);
                run.Run("wait 1");
                Assert.Single(Labels("ChatMessageLabel"), "hi Tester");
                // The typed text is sent with the player's locale.
                Assert.Contains("ext lobby.message {\"m\":\"hello\",\"l\":\"en\"}", GameServer.Log);
                Assert.DoesNotContain("hola", Labels("ChatMessageLabel"));
                WidgetChat chat = Object.FindObjectOfType<WidgetChat>();
                // Unread stays 0 while the chat is open; after closing it, one incoming line
                // counts as 1.
                Assert.Equal(0, chat.UnreadMessages);
                run.Run("touch ChatRollButton", "wait 1");
                GameServer.Push(Chat("anyone?", "en", "Bea", 2002));
                Assert.True(run.WaitFor(() => chat.UnreadMessages == 1), run.Log);

                // Reporting opens from the chat, asks for a reason ("spam") and is confirmed with
                // ButtonYes.
                run.Run("touch ReportButton", "wait 1", "touch ButtonReport", "wait 1", "type LabelUserMessage spam", "touch ButtonYes");
                Assert.True(run.WaitFor(() => GameServer.Log.Any(l => l.StartsWith("ext lobby.report "))), run.Log);
                string report = GameServer.Log.First(l => l.StartsWith("ext lobby.report "));
                Assert.Contains("\"m\":\"spam\"", report);
                // The report carries the chat lines as "sender:text" and the senders as "name=id".
                Assert.Contains("Bea:hi Tester", report);
                Assert.Contains("Bea=2002", report);
            }
        }

        [Fact]
        public void ChatOfUnvalidatedAccountOffersTheValidationMail()
        {
            // The account is marked not validated, so sending chat is refused.
            using (GameRun run = new GameRun(r => File.WriteAllText(Path.Combine(r.Data, "gameserver.json"),
                File.ReadAllText(Path.Combine(r.Data, "gameserver.json")).Replace("\"valid\": true", "\"valid\": false"))))
            {
                run.LogIn();
                // Instead of sending, the game offers the validation mail, which ButtonBuy
                // accepts.
                run.Run("wait 1", "touch ChatRollButton", "wait 1", "touch ChatInputField", "type ChatInputField hello", "wait 1", "touch ButtonBuy");
                Assert.True(run.WaitFor(() => GameServer.Log.Contains("ext lobby.resendValidationMail {}")), run.Log);
                Assert.DoesNotContain(GameServer.Log, l => l.StartsWith("ext lobby.message"));
            }
        }
        // Adds global properties (backend/deviceProperty.json) for one run.
        static void Globals(GameRun r, string properties)
        {
            string path = Path.Combine(r.Data, "backend", "deviceProperty.json");
            // The properties are inserted after the gplus_login_enabled entry. If that exact text
            // changes, Replace matches nothing and the run silently uses the defaults.
            File.WriteAllText(path, File.ReadAllText(path).Replace("\"gplus_login_enabled\": true,", "\"gplus_login_enabled\": true, " + properties + ","));
        }

        [Fact]
        public void NicknameForAllIsTestedThenChanged()
        {
            using (GameRun run = new GameRun(r =>
            {
                // change_nick_for_all allows a nickname change without an item. The empty reply
                // lets both changeNickname calls succeed.
                Globals(r, "\"change_nick_for_all\": true");
                r.WriteData("replies/lobby.changeNickname.json", "{\"params\": {}}");
            }))
            {
                run.LogIn();
                run.Run("wait 1");
                GameServer.Push(OwnProfile);
                run.Run("wait 1", "touch ButtonChangeNick", "wait 1", "type TextFieldNick ab", "touch ButtonAccept");
                // "ab" is rejected as too short before anything is sent. The label shows the
                // KEY_NOT_FOUND text because the locale has no such key.
                Assert.True(run.WaitFor(() => Labels("LabelText").Contains("KEY_NOT_FOUND - popupchangenick.invalidlength")), run.Log);
                run.Run("type TextFieldNick Newbie", "touch ButtonAccept");
                Assert.True(run.WaitFor(() => Labels("LabelText").Contains("KEY_NOT_FOUND - popupchangenick.changed")), run.Log);
                // A valid nickname is first checked with test:true and then applied with
                // test:false. The order is asserted.
                Assert.Equal(new[] { "ext lobby.changeNickname {\"nickname\":\"Newbie\",\"test\":true}", "ext lobby.changeNickname {\"nickname\":\"Newbie\",\"test\":false}" },
                    GameServer.Log.Where(l => l.StartsWith("ext lobby.changeNickname")));
            }
        }

        [Fact]
        public void NicknameChangeItemShowsTheButtonWithItsUses()
        {
            using (GameRun run = new GameRun(r =>
            {
                Globals(r, "\"change_nick_is_active\": true");
                // An inventory item with equipment type changenickname and maxUses 2 gives the
                // player the change button.
                r.WriteData("replies/store.inventory.json", "{\"params\": {\"inventory\": [{\"item\": {\"equipmentTypes\": {\"t\": \"string[]\", \"v\": [\"changenickname\"]}, \"maxUses\": 2}}]}}");
            }))
            {
                run.LogIn();
                run.Run("wait 1");
                GameServer.Push(OwnProfile);
                // The button appears only once the own profile has arrived.
                Assert.True(run.WaitFor(() => run.Host.FindActive("ButtonChangeNick").Count == 1), run.Log);
                run.Run("touch ButtonChangeNick", "wait 1");
                // The item's uses are counted (the for-all change has none: its label stays hidden).
                Assert.Single(Labels("LabelUses"));
            }
        }
        // The game server's user for a Facebook login (Facebook id 1002).
        static void FacebookUser(GameRun r)
        {
            string server = Path.Combine(r.Data, "gameserver.json");
            // Adds a game-server user under Facebook1002 before the "*" entry, so the Facebook
            // login finds it first.
            File.WriteAllText(server, File.ReadAllText(server).Replace("\"*\": {", "\"Facebook1002\": {\"id\": 2, \"name\": \"Fabi\", " +
                "\"vars\": {\"uc\": {\"t\": \"array\", \"v\": [\"Fabi\", 1, 0, {\"t\": \"long\", \"v\": 1002}]}}}, \"*\": {"));
        }

        // A Facebook player with that many invitable friends, logged in.
        static GameRun FacebookFriends(int count)
        {
            GameRun run = new GameRun(r =>
            {
                // Writes count invitable friends with ids fb1…fbN and names "Friend 1"… in the
                // Graph API response file.
                r.WriteData("facebook/v2.0_me_invitable_friends.json", "{\"data\": [" + string.Join(",", Enumerable.Range(1, count).Select(i =>
                    "{\"id\": \"fb" + i + "\", \"name\": \"Friend " + i + "\", \"picture\": {\"data\": {\"url\": \"http://127.0.0.1:1/" + i + ".png\"}}}")) + "]}");
                FacebookUser(r);
            });
            // Login waits for the connection status in the log; both waits allow 30 seconds.
            Assert.True(run.WaitFor(() => run.Log.Contains(":CONN: TalsaVik status"), 30), run.Log);
            run.Run("touch ButtonFbLogin");
            Assert.True(run.WaitFor(() => Application.loadedLevelName == "PreLobbyScene", 30), run.Log);
            run.Run("wait 1");
            return run;
        }

        [Fact]
        public void CornerMenuInviteSendsOnlyTheFriendsLeftSelected()
        {
            using (GameRun run = FacebookFriends(8))
            {
                run.Run("touch LeftCornerMenuTemplate", "wait 1", "touch ButtonInviteFriends");
                Assert.True(run.WaitFor(() => Labels("LabelName").Contains("Friend 6")), run.Log);
                // After select-all and a touch on the second slot, only fb2 is left selected.
                run.Run("touch CheckBoxSelectAll", "touch Slot2/InviteFriendsFriendWidget", "touch ButtonInvite");
                Assert.True(run.WaitFor(() => FB.AppRequests.Count == 1), run.Log);
                // The one request holds just fb2.
                Assert.Equal(new[] { "fb2" }, FB.AppRequests[0]);
            }
        }

        [Fact]
        public void FacebookFriendsInvitedInPagesAndBatchesThenPopupCloses()
        {
            // 56 friends are more than one page and more than one batch.
            using (GameRun run = FacebookFriends(56))
            {
                // The profile is switched to user 1002 so it belongs to the Facebook player.
                GameServer.Push(OwnProfile.Replace("1001", "1002"));
                run.Run("wait 1", "touch ButtonInviteFriends");
                Assert.True(run.WaitFor(() => Labels("LabelName").Contains("Friend 6")), run.Log);
                run.Run("touch ButtonRight", "wait 0.5");
                // The second page shows Friend 7 to 12, six per page. Sorting by length and then
                // text puts "Friend 9" before "Friend 10".
                Assert.Equal(Enumerable.Range(7, 6).Select(i => "Friend " + i), Labels("LabelName").OrderBy(l => l.Length).ThenBy(l => l));
                run.Run("touch ButtonInvite");
                // The first request is out, and the success message is the only LabelText.
                Assert.True(run.WaitFor(() => FB.AppRequests.Count == 1 && Labels("LabelText").Length == 1), run.Log);
                // The next batch waits for the success message, which a tap anywhere closes.
                run.Run("tap");
                Assert.True(run.WaitFor(() => FB.AppRequests.Count == 2 && Object.FindObjectOfType<PopupInviteFriends>() == null), run.Log);
                // All 56 friends are sent in two batches: 50 and then 6, ending with fb56.
                Assert.Equal(new[] { 50, 6 }, FB.AppRequests.Select(a => a.Length));
                Assert.Equal("fb56", FB.AppRequests[1].Last());
            }
        }
        [Fact]
        public void FrameworkLobbyChallengeOpensFriendsRankingWhoseRowSendsInvite()
        {
            using (GameRun run = new GameRun(FacebookUser))
            {
                // Set before login, so loading PreLobbyScene uses the TaldaRio.LobbyScene entry.
                run.Host.Scenes["PreLobbyScene"] = new[] { "TaldaRio.LobbyScene" };
                Assert.True(run.WaitFor(() => run.Log.Contains(":CONN: TalsaVik status"), 30), run.Log);
                run.Run("touch ButtonFbLogin");
                Assert.True(run.WaitFor(() => Application.loadedLevelName == "PreLobbyScene", 30), run.Log);
                // An online friend in a room that is not playing: its row offers the challenge.
                GameServer.Push("{\"cmd\": \"lobby.listfriends\", \"params\": {\"f\": [{\"id\": {\"t\": \"long\", \"v\": 2002}, \"nickname\": \"Pal\", \"online\": true, " +
                    "\"p\": {\"t\": \"long[]\", \"v\": [1, 2, 3]}, \"r\": {\"id\": 5}}]}}");
                // The lobby's challenge button lists friends in a ranking, and the row's own
                // challenge button sends the invite.
                run.Run("wait 2", "touch ButtonChallenge", "wait 1", "touch RankingPlayerWidget/ButtonChallenge", "wait 1");
                // The invite names the friend by nickname.
                Assert.True(GameServer.Log.Contains("ext room.invite {\"invitees\":[\"Pal\"]}"), run.Log);
            }
        }

        [Fact]
        public void NewPlayerIsWelcomedAndCanPlayNow()
        {
            // Adds a "new" value to the login user, which makes the game welcome a new player.
            using (GameRun run = new GameRun(r => File.WriteAllText(Path.Combine(r.Data, "gameserver.json"),
                File.ReadAllText(Path.Combine(r.Data, "gameserver.json")).Replace("\"valid\": true,", "\"valid\": true, \"new\": 1000,"))))
            {
                run.LogIn();
                Assert.True(run.WaitFor(() => Object.FindObjectOfType<PopupWelcome>() != null), run.Log);
                // The welcome asks the server for the user list.
                Assert.Contains("ext lobby.listUsers {}", GameServer.Log);
                run.Run("wait 1", "touch ButtonPlayNow", "wait 1");
                Assert.Contains(GameServer.Log, l => l.StartsWith("ext room.play {"));
            }
        }

        [Fact]
        public void MoreGamesListsTheBackendsOtherGames()
        {
            using (GameRun run = new GameRun())
            {
                run.LogIn();
                run.Run("wait 1", "touch ButtonMoreGames");
                // The other game's name shows the KEY_NOT_FOUND fallback, since the locale lacks
                // the key.
                Assert.True(run.WaitFor(() => Labels("LabelName").Contains("KEY_NOT_FOUND - popupmoregames.othergame")), run.Log);
                Assert.Contains(Backend.Log, l => l.StartsWith("GET /home/game/otherGames?environment="));
            }
        }

        [Fact]
        public void WinOffersTheRatePopupInTheLobbyWhoseRateOpensTheStoreAndIsRemembered()
        {
            // The final match status and a "w" message are built with MatchTests helpers and
            // served as replies to numbies.select.
            string last = MatchTests.Status(1, new[] { 3, 2 }, 9, 0, 3, 2, 2, 3);
            string w = "{\"cmd\": \"w\", \"params\": {\"w\": {\"t\": \"int[]\", \"v\": [0]}, \"pl\": " + MatchTests.L(25) + ", \"cl\": " + MatchTests.L(190) + ", \"numbiesStatus\": " + last + "}}";
            using (GameRun run = MatchTests.OpenMatch(MatchTests.Start, prepare: MatchTests.Replies("numbies.select", MatchTests.RoomVars(last), w)))
            {
                // The move ends the match with this "w" message, and the end-game popup appears.
                run.Run("touch NumbieWater");
                Assert.True(run.WaitFor(() => run.Host.FindActive("PopupNumbiesEndGame/ButtonClose").Count > 0, 30), run.Log);
                run.Run("wait 1", "touch PopupNumbiesEndGame/ButtonClose");
                // Closing the end-game popup returns to the lobby, where the rate popup is
                // offered.
                Assert.True(run.WaitFor(() => Object.FindObjectOfType<PopupRate>() != null, 30), run.Log);
                run.Run("wait 1", "touch PopupRate/ButtonRate", "wait 1");
                // Rating opens the store page through a market link.
                Assert.Contains(StandInEngine.OpenedUrls, u => u.StartsWith("market://details?id="));
                // The game version is stored in popupRateShowed. The test expects that saved value
                // to keep the popup from being offered again.
                Assert.Equal(TaldaRio.GameClient.Instance.GameVersion, PlayerPrefs.GetInt("popupRateShowed"));
                Assert.Null(Object.FindObjectOfType<PopupRate>());
            }
        }
    }
}
