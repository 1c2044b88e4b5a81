/*
 * Drives lobby flows end to end through GameRun. Each test builds a prepare action that rewrites
 * the copied sample data (player level and coins, a game room, translations, canned server
 * replies), then logs in, enters a world and touches widgets by path. It then checks visible texts
 * or the commands recorded in GameServer.Log. Game builds the game records that go into room.list
 * and into pushed room.update messages, using L and Player for the typed JSON.
 * Transition.IsTransitioning is static, so scene checks go through Reached, which also waits for
 * the fade to end.
 */
using System;
using System.IO;
using System.Linq;
using Servers;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LobbyTests
    {
        /// <summary>
        /// Wraps a number as the typed long the JSON data uses: L(500) gives {"t": "long", "v":
        /// 500}.
        /// </summary>
        static string L(long v)
        {
            return "{\"t\": \"long\", \"v\": " + v + "}";
        }

        /// <summary>
        /// Player(1001, "Tester", true) gives {"id": {"t": "long", "v": 1001}, "nickname":
        /// "Tester", "paid": true}.
        /// </summary>
        static string Player(long id, string nick, bool paid)
        {
            return "{\"id\": " + L(id) + ", \"nickname\": \"" + nick + "\", \"paid\": " + (paid ? "true" : "false") + "}";
        }

        // A game of the player (1001) against Rival (2002); an offer is Rival's unstarted game where the player has not paid.
        static string Game(string id, string mode, int turn, bool finished = false, long msPerTurn = 300000, bool offer = false)
        {
            // In an offer the player's paid flag is false and Rival becomes player1, so the game
            // reads as Rival's; otherwise the player is player1 and has paid.
            string me = Player(1001, "Tester", !offer), rival = Player(2002, "Rival", true);
            // Every game bets 500 coins with bag 1000 and deep 1; winners [1001] is added only for
            // finished games, and started is false only for offers.
            return "{\"id\": \"" + id + "\", \"mode\": \"" + mode + "\", \"coinsl\": " + L(500) + ", \"bagl\": " + L(1000) +
                ", \"started\": " + (offer ? "false" : "true") + ", \"finished\": " + (finished ? "true" : "false") +
                ", \"player1\": " + (offer ? rival : me) + ", \"player2\": " + (offer ? me : rival) + ", \"playerTurn\": " + L(turn) +
                (finished ? ", \"winners\": {\"t\": \"long[]\", \"v\": [1001]}" : "") +
                ", \"config\": {\"deep\": 1, \"msPerTurn\": " + L(msPerTurn) + "}}";
        }

        // The player at that level with 200000 coins, a game room Game1 that room.join joins, translations, and the room.list reply.
        static Action<GameRun> Data(int level, params string[] games)
        {
            // Runs as GameRun's prepare, after the sample folder is copied and before the host
            // starts, so it can read and rewrite the copied files.
            return r =>
            {
                // Each Replace changes nothing if the sample text differs, and the run would then
                // keep the sample player and rooms. The new Game1 room is put first in the rooms
                // array.
                r.WriteData("gameserver.json", File.ReadAllText(Path.Combine(r.Data, "gameserver.json"))
                    .Replace("[\"Tester\", 1, 0,", "[" + level + ", " + L(200000) + ", " + L(0) + ",")
                    .Replace("\"rooms\": [", "\"rooms\": [{\"id\": 2, \"name\": \"Game1\", \"groupId\": \"games\", \"isGame\": true, \"maxUsers\": 2, \"vars\": {}},"));
                // Only the keys the tests read are written; PopupLobbyInvite.Text turns nickname
                // Rival and bet 500 into "Rival bets 500".
                r.WriteData("backend/translations/numbers_en.properties", "__LAST_UPDATE__=1\nNumbiesPreLobbyScene.Level=Level\n" +
                    "Numbies.Duration.TimeFast=Fast {0}\nNumbies.Duration.TimeSlow=Slow {0}\nPopupNumbiesCreateGame.MinLevel=From level {0}\n" +
                    "PopupNumbiesHelp.FireWorld=Fire world\nPopupLobbyInvite.Text={0} bets {1}\nNumbies.Error20.1=Not enough coins\n");
                // Entry i (1 to 4) gets a fast time of 60000*i ms and a slow time of 86400000*i
                // ms. The fourth gives 240000 ms and 345600000 ms, which the Fire world test
                // expects as "Fast 4m" and "Slow 4d".
                string modes = string.Join(", ", Enumerable.Range(1, 4).Select(i => "{\"msFastGame\": " + L(60000 * i) + ", \"msSlowGame\": " + L(86400000L * i) + "}"));
                // The room.list reply the lobby gets; with no games passed its games array is
                // empty.
                r.WriteData("replies/room.list.json", "{\"params\": {\"modes\": [" + modes + "], \"games\": [" + string.Join(", ", games) + "]}}");
                r.WriteData("replies/room.join.json", "{\"room\": \"Game1\"}");
            };
        }

        /// <summary>
        /// Texts of the active objects matching the path, in the order FindActive returns them;
        /// empty when none is active.
        /// </summary>
        static string[] Texts(GameRun run, string path)
        {
            return run.Host.FindActive(path).Select(g => g.GetComponent<tk2dTextMesh>().text).ToArray();
        }

        // The scene is loaded and its transition is over (the flag is static: a run must not end in the middle of one).
        static void Reached(GameRun run, string scene)
        {
            // Waits up to WaitFor's default 20 s of game time; the run log becomes the failure
            // message.
            Assert.True(run.WaitFor(() => Application.loadedLevelName == scene && !TaldaRio.Transition.IsTransitioning), run.Log);
        }

        // Logs in, lets PreLobbyScene start, and enters that world's lobby (none: stays).
        static void Enter(GameRun run, string world)
        {
            run.LogIn();
            // Gives PreLobbyScene a second of game time to set up before a world is touched.
            run.Run("wait 1");
            // A null world leaves the run on PreLobbyScene.
            if (world != null)
            {
                run.Run("touch " + world);
                Reached(run, "LobbyScene");
            }
        }

        static void Sent(GameRun run, string line)
        {
            // Polls the server's command log for up to 5 s of game time; the line must match the
            // client's JSON text exactly, key order included.
            Assert.True(run.WaitFor(() => GameServer.Log.Contains(line), 5), line + "\n" + run.Log);
        }

        [Fact]
        public void WorldsOpenByLevelAndFirstWaterTapOffersTutorial()
        {
            // At level 12 the Earth world is expected to show a "Level 20" blocked label and Wind
            // none.
            using (GameRun run = new GameRun(Data(12)))
            {
                Enter(run, null);
                Assert.Equal(new[] { "Level 20" }, Texts(run, "WorldEarth/LabelBlocked2"));
                Assert.Empty(Texts(run, "WorldWind/LabelBlocked2"));
                // Neither the Earth tap nor the first Water tap changes the scene; the Water tap
                // opens a PopupGeneric, and cancelling it still enters the lobby.
                run.Run("touch WorldEarth", "wait 1", "touch WorldWater", "wait 1");
                Assert.Equal("PreLobbyScene", Application.loadedLevelName);
                run.Run("touch PopupGeneric/ButtonCancel");
                Reached(run, "LobbyScene");
                run.Run("wait 1", "back");
                Reached(run, "PreLobbyScene");
                // After going back, a second Water tap goes straight to LobbyScene without the
                // popup.
                run.Run("wait 1", "touch WorldWater");
                Reached(run, "LobbyScene");
            }
        }

        [Fact]
        public void MyGamesInThreeListsKeptLiveResumeAndDelete()
        {
            // g3 is kept in a variable because the room.cancel reply returns it with delete true,
            // which removes it from the lists.
            string ended = Game("g3", "M2", 0, finished: true);
            // Four games: g1 and g2 running in M2 (g2 with an hour per turn), g3 ended in M2 and
            // g4 ended in M1. The + makes one delegate that calls Data's action first, then the
            // reply writer.
            using (GameRun run = new GameRun(Data(12, Game("g1", "M2", 0), Game("g2", "M2", 1, msPerTurn: 3600000), ended, Game("g4", "M1", 0, finished: true))
                + (r => r.WriteData("replies/room.cancel.json", "{\"cmd\": \"room.update\", \"params\": {\"delete\": true, \"gameData\": " + ended + "}}"))))
            {
                Enter(run, "WorldWind");
                Assert.True(run.WaitFor(() => Texts(run, "LabelTitleNumGames").Length == 3), run.Log);
                // The assertions expect three GameType sprites from these four games; g2 differs
                // from g1 only in its msPerTurn of 3600000 and is the one expected as
                // Game-classic.
                Assert.Equal(new[] { "Game-fast", "Game-classic", "Game-fast" },
                    run.Host.FindActive("WidgetLobbyGame/GameType").Select(g => g.GetComponent<tk2dSprite>().CurrentSprite.name));
                // Only one end-game price label has text, "+1000"; the others show an empty
                // string.
                Assert.Equal(new[] { "+1000" }, Texts(run, "LabelEndGamePrice").Where(t => t != "").ToArray());
                // The cancel must name g3, and the canned reply drops the title labels from 3 to
                // 2.
                run.Run("touch ButtonDelete", "wait 1", "touch PopupNumbiesDeleteGame/ButtonYes");
                Sent(run, "ext room.cancel {\"id\":\"g3\"}");
                Assert.True(run.WaitFor(() => Texts(run, "LabelTitleNumGames").Length == 2), run.Log);
                // The join names g2, so ButtonPlayGame is expected to act on g2 rather than g1
                // after the deletion.
                run.Run("touch ButtonPlayGame");
                Sent(run, "ext room.join {\"id\":\"g2\"}");
                Reached(run, "GameScene");
            }
        }

        [Fact]
        public void PlayNowAsksForTheWorldsModeAndJoinsTheGameGiven()
        {
            // The room.play reply hands back game g9, so the join that follows must name it.
            using (GameRun run = new GameRun(Data(12) + (r => r.WriteData("replies/room.play.json", "{\"params\": {\"gameData\": " + Game("g9", "M2", 0) + "}}"))))
            {
                Enter(run, "WorldWind");
                run.Run("touch ButtonPlayNow");
                // The Wind world asks for mode M2.
                Sent(run, "ext room.play {\"mode\":\"M2\"}");
                Sent(run, "ext room.join {\"id\":\"g9\"}");
                Reached(run, "GameScene");
            }
        }

        [Fact]
        public void CreateGameShowsWorldsDurationsDefaultBetAndHelp()
        {
            // Level 31 with 200000 coins; the popup's default bet is expected to be 55000.
            using (GameRun run = new GameRun(Data(31)))
            {
                Enter(run, "WorldFire");
                run.Run("wait 1", "touch ButtonCreateGame", "wait 1");
                Assert.Equal(new[] { "Fast 4m" }, Texts(run, "PopupNumbiesCreateGame/LabelDurationDescription1"));
                Assert.Equal(new[] { "Slow 4d" }, Texts(run, "PopupNumbiesCreateGame/LabelDurationDescription2"));
                Assert.Equal(new[] { "55000" }, Texts(run, "PopupNumbiesCreateGame/LabelBetPrice"));
                run.Run("touch ButtonHelp", "wait 1");
                Assert.Equal(new[] { "Fire world" }, Texts(run, "PopupNumbiesHelp/LabelWorld"));
                // The second table-size and duration boxes turn into deep 0 and fast false in the
                // room.new request, with mode M4 for the Fire world.
                run.Run("touch PopupNumbiesHelp/ButtonClose", "touch CheckBoxTableSize2", "touch CheckBoxDuration2", "touch ButtonRandomRival");
                Sent(run, "ext room.new {\"coinsl\":55000,\"deep\":0,\"mode\":\"M4\",\"fast\":false,\"autoSelectSquaresAlone\":false}");
            }
        }

        [Fact]
        public void CreateGameWithLessThanTheLeastBetKeepsTheLeastBet()
        {
            // The second action runs after Data's, so it finds Data's L(200000) and lowers the
            // coins to 3000.
            using (GameRun run = new GameRun(Data(12) + (r => r.WriteData("gameserver.json", File.ReadAllText(Path.Combine(r.Data, "gameserver.json")).Replace(L(200000), L(3000))))))
            {
                Enter(run, "WorldWind");
                // ButtonLeft tries to lower the bet, but the label stays at 5000, and that is the
                // bet room.new sends.
                run.Run("wait 1", "touch ButtonCreateGame", "wait 1", "touch Slider/ButtonLeft");
                Assert.Equal(new[] { "5000" }, Texts(run, "PopupNumbiesCreateGame/LabelBetPrice"));
                run.Run("touch ButtonRandomRival");
                Sent(run, "ext room.new {\"coinsl\":5000,\"deep\":1,\"mode\":\"M2\",\"fast\":true,\"autoSelectSquaresAlone\":false}");
            }
        }

        [Fact]
        public void CreateGameAgainstSuggestedRivalInvitesThenCreatesWithVs()
        {
            // bestOpponents reply with one online rival, id 3003, which room.new must then send as
            // vs.
            string opponents = "{\"params\": {\"opponents\": [{\"id\": " + L(3003) + ", \"nickname\": \"Suggested\", \"level\": 7, \"online\": true}]}}";
            using (GameRun run = new GameRun(Data(12) + (r => r.WriteData("replies/room.bestOpponents.json", opponents))))
            {
                Enter(run, "WorldWind");
                run.Run("wait 1", "touch ButtonCreateGame", "wait 1");
                // For a level 12 creator the min-level label is expected as "From level 21".
                Assert.Equal(new[] { "From level 21" }, Texts(run, "PopupNumbiesCreateGame/LabelMinLevel"));
                run.Run("touch ButtonChooseRival", "wait 1", "touch SpriteRivals");
                Assert.Equal(new[] { "Suggested" }, Texts(run, "NumbiesRivalBox/LabelName"));
                // The invite goes out before room.new, and no exception may reach the log.
                run.Run("touch ButtonInvite");
                Sent(run, "ext room.invite {\"invitees\":[\"Suggested\"]}");
                Sent(run, "ext room.new {\"coinsl\":55000,\"deep\":1,\"mode\":\"M2\",\"vs\":3003,\"fast\":true,\"autoSelectSquaresAlone\":false}");
                Assert.DoesNotContain("[Exception]", run.Log);
            }
        }

        [Fact]
        public void OfferYesJoinsNoCancelsAndServerMessageShowsItsError()
        {
            using (GameRun run = new GameRun(Data(12)))
            {
                Enter(run, null);
                // A room.update with delete false carrying Rival's unstarted game g7, pushed as if
                // from the server.
                string offer = "{\"cmd\": \"room.update\", \"params\": {\"delete\": false, \"gameData\": " + Game("g7", "M1", 0, offer: true) + "}}";
                GameServer.Push(offer);
                // Rival's nickname and the 500 coin bet fill "{0} bets {1}".
                Assert.True(run.WaitFor(() => Texts(run, "PopupLobbyInvite/LabelText").Contains("Rival bets 500")), run.Log);
                run.Run("touch PopupLobbyInvite/ButtonNo");
                Sent(run, "ext room.cancel {\"id\":\"g7\"}");
                // A server message with id 2 is expected to show the Not enough coins error.
                GameServer.Push("{\"cmd\": \"message\", \"params\": {\"id\": 2}}");
                Assert.True(run.WaitFor(() => Texts(run, "PopupError/LabelText").Contains("Not enough coins")), run.Log);
                // Pushing the same offer again reopens the invite, and accepting joins g7 and
                // loads GameScene.
                GameServer.Push(offer);
                run.Run("wait 1", "touch PopupLobbyInvite/ButtonYes");
                Sent(run, "ext room.join {\"id\":\"g7\"}");
                Reached(run, "GameScene");
            }
        }

        [Fact]
        public void ChallengeTheRivalOfAnEndedGameAndNudge()
        {
            // A single ended M2 game, so the Challenge and Touch buttons come from its widget.
            using (GameRun run = new GameRun(Data(12, Game("g3", "M2", 0, finished: true))))
            {
                Enter(run, "WorldWind");
                // Challenging invites the game's rival, then creates a game with its bet of 500
                // and vs 2002.
                run.Run("wait 1", "touch WidgetLobbyGame/ButtonChallenge", "wait 1", "touch PopupLobbyChallenge/ButtonTouch");
                Sent(run, "ext room.invite {\"invitees\":[\"Rival\"]}");
                Sent(run, "ext room.new {\"coinsl\":500,\"deep\":1,\"mode\":\"M2\",\"vs\":2002,\"fast\":true,\"autoSelectSquaresAlone\":false}");
                // The nudge opens one PopupLobbyTouch and hides the widget's Touch button.
                run.Run("touch WidgetLobbyGame/ButtonTouch", "wait 1");
                Assert.Single(run.Host.FindActive("PopupLobbyTouch"));
                Assert.Empty(run.Host.FindActive("WidgetLobbyGame/ButtonTouch"));
            }
        }
    }
}
