/*
 * Tests the match scene against the game server by building its JSON by hand: game data, status
 * and the room of a 4x4 match between Me (seat 0) and Rival. OpenMatch logs in and pushes the room
 * join, then waits for the board's WidgetNumbie objects. Replies writes replies/<cmd>.json as an
 * array listed in the order the test expects, with {"wait": n} entries placed between replies.
 * Checks go through Text and Shows for labels, Sent for lines sent to the server, and LineOn with
 * Row for which board line is lit. The tutorial tests use OpenTutorial instead, which switches on
 * a test group in deviceProperty.json and types a fixed board.
 */
using System;
using System.Linq;
using Servers;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MatchTests
    {
        /// <summary>
        /// The user ids of seat 0 and seat 1. Status always puts Me as player1.
        /// </summary>
        const long Me = 1001, Rival = 2002;

        /// <summary>
        /// Wraps a value as a typed long. Strings are quoted, so an expression such as $now+60000
        /// goes out as text.
        /// </summary>
        internal static string L(object v)
        {
            return "{\"t\": \"long\", \"v\": " + (v is string ? "\"" + v + "\"" : v) + "}";
        }

        static string B(bool b)
        {
            return b ? "true" : "false";
        }

        static string Player(long id, int points, bool leave)
        {
            return "{\"id\": " + L(id) + ", \"points\": " + points + ", \"leave\": " + B(leave) + ", \"paid\": true}";
        }

        /// <summary>
        /// A board 4 wide, 4 high and 2 layers deep, which is why Room sends 32 squares.
        /// </summary>
        const string Config = "{\"width\": 4, \"height\": 4, \"deep\": 2, \"range\": 9, \"players\": 2}";

        /// <summary>
        /// A rival of 0 sends player2 as an empty object, as in EmptyGameOffersToLeave. bagl is
        /// fixed at 190, the value LabelPriceValue shows.
        /// </summary>
        static string GameData(long coins = 100, int p2 = 0, bool leave = false, bool started = true, bool finished = false, long rival = Rival)
        {
            return "{\"id\": \"G1\", \"coinsl\": " + L(coins) + ", \"bagl\": " + L(190) + ", \"started\": " + B(started) +
                ", \"finished\": " + B(finished) + ", \"player1\": " + Player(Me, 0, leave) + ", \"player2\": " +
                (rival == 0 ? "{}" : Player(rival, p2, false)) + ", \"expires\": " + L("$now+60000") + ", \"config\": " + Config + ", \"mode\": \"M1\"}";
        }

        // The status of a 4x4 match of the player (seat 0) against Rival: selections as (x, y) pairs.
        internal static string Status(int turn, int[] sels, int p1, int p2, int fromX, int fromY, int move, int state = 2, string gameData = null)
        {
            // sels is a flat list of x, y pairs. For example, {3, 2, 3, 0} gives the two
            // selections (3, 2) and (3, 0), and an odd trailing value is dropped.
            string selections = string.Join(", ", Enumerable.Range(0, sels.Length / 2).Select(i => "{\"x\": " + sels[2 * i] + ", \"y\": " + sels[2 * i + 1] + "}"));
            return "{\"playerTurn\": " + turn + ", \"player1\": " + L(Me) + ", \"player2\": " + L(Rival) + ", \"points1\": " + L(p1) +
                ", \"points2\": " + L(p2) + ", \"state\": " + state + ", \"selections\": [" + selections + "], \"fromX\": " + fromX +
                ", \"fromY\": " + fromY + ", \"nextMove\": " + move + ", \"expires\": " + L("$now+60000") + ", \"gameData\": " + (gameData ?? GameData()) + "}";
        }

        /// <summary>
        /// The opening status: seat 0 to play, no selections, no points, a line from (1, 2) with
        /// move 1, and state 2.
        /// </summary>
        internal static readonly string Start = Status(0, new int[0], 0, 0, 1, 2, 1);

        // Top layer: 3 5 box oil / king 4 hidden 1 / 2 7 8 9 / 1 2 3 4; the layer below all 1.
        static string Room(bool fast, string status)
        {
            string[] top = { "3", "5", "0,\"t\":2", "-2", "12", "4", "6,\"t\":3", "1", "2", "7", "8", "9", "1", "2", "3", "4" };
            // The 16 top squares come first, followed by 16 squares of value 1 for the lower
            // layer.
            string board = string.Join(", ", top.Concat(Enumerable.Repeat("1", 16)).Select(n => "{\"n\": " + n + "}"));
            return "{\"id\": 7, \"name\": \"G1\", \"groupId\": \"games\", \"isGame\": true, \"maxUsers\": 2, \"vars\": {\"r\": {\"fast\": " + B(fast) +
                "}, \"numbiesPersistent\": {\"board\": [" + board + "], \"config\": " + Config + ", \"mode\": \"M1\"}, \"numbiesStatus\": " + status + ", \"step\": 3}}";
        }

        internal static string RoomVars(string status)
        {
            return "{\"roomVars\": {\"numbiesStatus\": " + status + "}}";
        }

        // Logs in, then the game server joins the player to the match G1 (room.lobby goes back to the lobby).
        internal static GameRun OpenMatch(string status, bool fast = false, Action<GameRun> prepare = null)
        {
            GameRun run = new GameRun(r => { r.WriteData("replies/room.lobby.json", "{\"room\": \"Lobby\"}"); prepare?.Invoke(r); });
            run.LogIn();
            GameServer.Push("{\"room\": " + Room(fast, status) + "}");
            // On failure the run is disposed before throwing, so the temporary folder and static
            // state are cleaned up even though no caller gets the run.
            if (!run.WaitFor(() => UnityEngine.Object.FindObjectsOfType<WidgetNumbie>().Length > 0))
            {
                run.Dispose();
                throw new InvalidOperationException("no match scene:\n" + run.Log);
            }
            return run;
        }

        internal static Action<GameRun> Replies(string cmd, params string[] replies)
        {
            // All replies of one command go into a single array file.
            return r => r.WriteData("replies/" + cmd + ".json", "[" + string.Join(", ", replies) + "]");
        }

        static string Text(GameRun run, string path)
        {
            // Takes the last matching object, or null when none is active. Shows then keeps
            // waiting instead of failing at once.
            GameObject label = run.Host.FindActive(path).LastOrDefault();
            return label == null ? null : label.GetComponent<tk2dTextMesh>().text;
        }

        static void Sent(GameRun run, string line)
        {
            // Waits up to 10 seconds for this exact line among those the server received.
            Assert.True(run.WaitFor(() => GameServer.Log.Contains(line), 10), line + "\n" + run.Log);
        }

        static void Shows(GameRun run, string path, string text, double seconds = 15)
        {
            Assert.True(run.WaitFor(() => Text(run, path) == text, seconds), path + " = " + Text(run, path) + ", not " + text);
        }

        // The tiles of the board, by x then y; a tile's line is on when its hole is not greyed.
        static bool[] LineOn(GameRun run)
        {
            // Read in the order FindObjectsOfType returns the tiles, taken to be x then y. Index 4
            // * x + y is therefore tile (x, y).
            return UnityEngine.Object.FindObjectsOfType<WidgetBoardTile>().Select(t => t.transform.Find("SpriteHole").GetComponent<tk2dSprite>().color == Color.white).ToArray();
        }

        static bool[] Row(int y)
        {
            // True where index % 4 equals y, so Row(2) lights indices 2, 6, 10 and 14: the row y =
            // 2 across all four x.
            return Enumerable.Range(0, 16).Select(i => i % 4 == y).ToArray();
        }

        [Fact]
        public void MatchOpensBoardAndFollowsTheStatusTurn()
        {
            using (GameRun run = OpenMatch(Start))
            {
                WidgetNumbie[] numbies = UnityEngine.Object.FindObjectsOfType<WidgetNumbie>();
                // 31 of the 32 squares are expected active.
                Assert.Equal(31, numbies.Count(n => n.gameObject.activeSelf));
                // Only the square of type 2 is drawn as a box, and only the negative value as oil.
                Assert.Equal(new[] { "NumbieBox(Clone)" }, numbies.Where(n => n.Square.t == 2).Select(n => n.name));
                Assert.Equal(new[] { "NumbieOil(Clone)" }, numbies.Where(n => n.Square.n < 0).Select(n => n.name));
                // Only the 12 wears the crown.
                Assert.Equal(new[] { 12 }, numbies.Where(n => n.transform.Find("Crown").gameObject.activeSelf).Select(n => n.Square.n));
                // A match that isn't fast shows the classic clock sprite.
                Assert.Equal("ico-game-classic", run.Host.FindActive("SpriteClock").Single().GetComponent<tk2dSprite>().CurrentSprite.name);
                Shows(run, "LabelPriceValue", "190");
                // The status expires 60 seconds after it was made, so the timer shows a value in
                // the fifties.
                Assert.StartsWith("00:5", Text(run, "TimerWidget/LabelTimer"));
                Assert.True(run.WaitFor(() => LineOn(run).SequenceEqual(Row(2))), "the line of (1, 2) across");
                Assert.Empty(run.Host.FindActive("Player1/SleepPlayer"));
                // With seat 0 to play, only Player2 shows the sleep marker.
                Assert.Single(run.Host.FindActive("Player2/SleepPlayer"));
                run.Run("touch LeftCornerMenuTemplate", "wait 1", "touch ButtonChat", "wait 1");
                Assert.True(UnityEngine.Object.FindObjectOfType<WidgetChat>().IsChatUnrolled);
            }
        }

        [Fact]
        public void ManualAbsentButtonStepsAwayAndReadyComesBack()
        {
            using (GameRun run = OpenMatch(Start))
            {
                run.Run("touch RightCornerMenuTemplate", "wait 1", "touch ButtonManualAbsent", "wait 1");
                Sent(run, "ext game.manualAbsent {\"manualAbsent\":true}");
                run.Run("touch PopupManualAbsent/ButtonReady", "wait 1");
                Sent(run, "ext game.manualAbsent {\"manualAbsent\":false}");
                Assert.Empty(run.Host.FindActive("PopupManualAbsent"));
            }
        }

        [Fact]
        public void TouchSendsSelectAndRivalSelectionIsPlayed()
        {
            // mine: the player took (3, 2) for 9 points and the turn passes to the rival, with
            // move 2 (down from x 3). rivals: the rival took the oil at (3, 0) for -2 and the turn
            // comes back with move 1 (across y 0).
            string mine = Status(1, new[] { 3, 2 }, 9, 0, 3, 2, 2), rivals = Status(0, new[] { 3, 2, 3, 0 }, 9, -2, 3, 0, 1);
            using (GameRun run = OpenMatch(Start, prepare: Replies("numbies.select", RoomVars(mine), "{\"wait\": 8}", RoomVars(rivals))))
            {
                run.Run("wait 1.5", "touch NumbieWater");
                Sent(run, "ext numbies.select {\"x\":3,\"y\":3,\"sp\":3}");
                Shows(run, "Player1/LabelPoints", "9");
                // Move 2 lights index / 4 == 3, the column x = 3.
                Assert.True(run.WaitFor(() => LineOn(run).SequenceEqual(Enumerable.Range(0, 16).Select(i => i / 4 == 3))), "the line of (3, 2) down");
                Shows(run, "Player2/LabelPoints", "-2");
                Assert.True(run.WaitFor(() => LineOn(run).SequenceEqual(Row(0))), "the line of (3, 0) across");
                // Rival's oil at (3, 0) and the player's 9 at (3, 2) are gone.
                Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<WidgetNumbie>(), n => n.gameObject.activeSelf && (n.Square.n == -2 || n.Square.n == 9));
            }
        }

        [Fact]
        public void LineComesBackAfterABlockedStatus()
        {
            // In between, a status with state 1 arrives, and after it the opening status again.
            using (GameRun run = OpenMatch(Start, prepare: Replies("numbies.select", "{\"wait\": 6}", RoomVars(Status(0, new int[0], 0, 0, 1, 2, 1, 1)), "{\"wait\": 3}", RoomVars(Start))))
            {
                Assert.True(run.WaitFor(() => LineOn(run).SequenceEqual(Row(2))), "the line of (1, 2) across");
                run.Run("touch NumbieWater");
                // A state 1 status turns off every line.
                Assert.True(run.WaitFor(() => LineOn(run).All(on => !on), 10), "blocked");
                Assert.True(run.WaitFor(() => LineOn(run).SequenceEqual(Row(2))), "the same line again");
            }
        }

        [Fact]
        public void BoardRebuiltAfterPicksThatDifferStillShowsTheLine()
        {
            // differing keeps the turn and the points but names (3, 1) as the pick instead of (3,
            // 2), so the board has to be rebuilt.
            string mine = Status(1, new[] { 3, 2 }, 9, 0, 3, 2, 2), differing = Status(1, new[] { 3, 1 }, 9, 0, 3, 2, 2);
            bool[] down = Enumerable.Range(0, 16).Select(i => i / 4 == 3).ToArray();
            using (GameRun run = OpenMatch(Start, prepare: Replies("numbies.select", RoomVars(mine), "{\"wait\": 6}", RoomVars(differing))))
            {
                run.Run("touch NumbieWater");
                Assert.True(run.WaitFor(() => LineOn(run).SequenceEqual(down)), "the line of (3, 2) down");
                // The game logs TABLERO ROTO when it rebuilds the board.
                Assert.True(run.WaitFor(() => run.Log.Contains("TABLERO ROTO"), 15), run.Log);
                run.Run("wait 1");
                Assert.True(run.WaitFor(() => LineOn(run).SequenceEqual(down)), "the same line on the rebuilt board");
            }
        }

        [Fact]
        public void WrongMoveShowsGameError()
        {
            // The move is refused with message 2, which the error popup shows as the key
            // numbies.error20.1.
            using (GameRun run = OpenMatch(Start, prepare: Replies("numbies.select", "{\"cmd\": \"message\", \"params\": {\"id\": 2}}")))
            {
                run.Run("touch NumbieWater");
                Shows(run, "PopupNumbiesGameError/LabelText1", "KEY_NOT_FOUND - numbies.error20.1");
            }
        }

        [Fact]
        public void WinShowsEndPopupAndCloseGoesToLobby()
        {
            // The final status: state 3, after the player's pick at (3, 2).
            string last = Status(1, new[] { 3, 2 }, 9, 0, 3, 2, 2, 3);
            // The win message: winners [0] (the player's seat), 25 points (pl) and 190 coins (cl).
            // These are the +25 and 190 the end popup shows.
            string w = "{\"cmd\": \"w\", \"params\": {\"w\": {\"t\": \"int[]\", \"v\": [0]}, \"pl\": " + L(25) + ", \"cl\": " + L(190) + ", \"numbiesStatus\": " + last + "}}";
            using (GameRun run = OpenMatch(Start, prepare: Replies("numbies.select", RoomVars(last), w)))
            {
                run.Run("touch NumbieWater");
                Shows(run, "PopupNumbiesEndGame/LabelShare", "KEY_NOT_FOUND - popupendgame.win.sharelabel", 30);
                Assert.Equal(new[] { "9", "0", "190", "+25" }, new[] { "LabelPoints1", "LabelPoints2", "LabelBag", "LabelPoints" }.Select(l => Text(run, "PopupNumbiesEndGame/" + l)));
                run.Run("wait 1", "touch PopupNumbiesEndGame/ButtonClose");
                Sent(run, "ext room.lobby {\"notPlaying\":false}");
                Assert.True(run.WaitFor(() => Application.loadedLevelName == "LobbyScene"), run.Log);
            }
        }

        [Fact]
        public void DoubleOrNothingAfterTheEndOffersTheNextPrizeAndSendsTheChoice()
        {
            string last = Status(1, new[] { 3, 2 }, 9, 0, 3, 2, 2, 3);
            string w = "{\"cmd\": \"w\", \"params\": {\"w\": {\"t\": \"int[]\", \"v\": [0]}, \"pl\": " + L(25) + ", \"cl\": " + L(190) + ", \"numbiesStatus\": " + last + "}}";
            // The next prize is 50 with at most 3 repeats. A positive prize is what opens the
            // roulette.
            string status = "{\"cmd\": \"doubleOrNothing.status\", \"params\": {\"nextWinl\": " + L(50) + ", \"maxRepeat\": 3}}";
            using (GameRun run = OpenMatch(Start, prepare: r => { Replies("numbies.select", RoomVars(last), w)(r); Replies("doubleOrNothing.status", status)(r); }))
            {
                run.Run("touch NumbieWater");
                // The end popup asks for the status; a positive next prize opens the roulette a second later.
                Shows(run, "PopupDoubleOrNothing/LabelDouble", "+50", 30);
                run.Run("touch PopupDoubleOrNothing/ButtonPlay");
                // The first play sends attempts 1.
                Sent(run, "ext doubleOrNothing.execute {\"play\":true,\"attempts\":1}");
            }
        }

        [Fact]
        public void PlayerWhoLeftSeesTheLoss()
        {
            // The player is marked as having left, with a stake of 100000 and a rival holding 4
            // points, so the loss shows as soon as the match opens.
            using (GameRun run = OpenMatch(Status(0, new int[0], 0, 4, 1, 2, 1, gameData: GameData(100000, 4, true))))
            {
                Shows(run, "PopupNumbiesEndGame/LabelTitle", "KEY_NOT_FOUND - popupendgame.lose.titlelabel");
                // A loser's XP: 1% of the stake times two players (not less than a tenth of the minimum bet, 500).
                Assert.Equal(new[] { "-100000", "+2000", "KEY_NOT_FOUND - popupendgame.lose.sharelabel" }, new[] { "LabelBag", "LabelPoints", "LabelShare" }.Select(l => Text(run, "PopupNumbiesEndGame/" + l)));
            }
        }

        [Fact]
        public void BackRightAfterOpeningFastGameConfirmsThenLeavesAndCancels()
        {
            using (GameRun run = OpenMatch(Start, true))
            {
                // In a fast match, back first asks for confirmation. Yes then leaves the room and
                // cancels the game.
                run.Run("back", "wait 0.2", "touch PopupNumbiesExitGame/ButtonYes");
                Sent(run, "ext room.lobby {\"notPlaying\":true}");
                Sent(run, "ext room.cancel {\"id\":\"G1\"}");
                Assert.True(run.WaitFor(() => Application.loadedLevelName == "LobbyScene"), run.Log);
            }
        }

        [Fact]
        public void BackInClassicGameLeavesAtOnce()
        {
            using (GameRun run = OpenMatch(Start))
            {
                // In a classic match, back leaves without the exit popup.
                run.Run("back");
                Sent(run, "ext room.lobby {\"notPlaying\":true}");
                Assert.Empty(run.Host.FindActive("PopupNumbiesExitGame"));
            }
        }

        [Fact]
        public void EmptyGameOffersToLeave()
        {
            // A game that hasn't started, is finished and has no second player.
            string update = "{\"cmd\": \"room.update\", \"params\": {\"gameData\": " + GameData(started: false, finished: true, rival: 0) + "}}";
            using (GameRun run = OpenMatch(Start))
            {
                GameServer.Push(update);
                Assert.True(run.WaitFor(() => run.Host.FindActive("PopupNumbiesLeaveEmptyGame/ButtonOk").Count > 0, 5), run.Log);
                run.Run("wait 0.5", "touch PopupNumbiesLeaveEmptyGame/ButtonOk");
                Sent(run, "ext room.lobby {\"notPlaying\":true}");
            }
        }

        // The tutorial board (scene content), Tile0 to Tile15 by rows, and the tutorial's bottom button shown to every group.
        static GameRun OpenTutorial(Action<GameRun> prepare = null)
        {
            GameRun run = new GameRun(r =>
            {
                // Inserts a testAB entry that gives all three groups the bottom button. It goes in
                // just before the gplus_login_enabled key of the copied properties file.
                r.WriteData("backend/deviceProperty.json", System.IO.File.ReadAllText(System.IO.Path.Combine(r.Data, "backend/deviceProperty.json"))
                    .Replace("\"gplus_login_enabled\"", "\"testAB\": {\"tutorial\": {\"A\": \"BOTTOM_BUTTON\", \"B\": \"BOTTOM_BUTTON\", \"C\": \"BOTTOM_BUTTON\"}}, \"gplus_login_enabled\""));
                prepare?.Invoke(r);
            });
            run.LogIn();
            // The values typed into Tile0 to Tile15 row by row. The -2 is on Tile6.
            int[] board = { 3, 5, 2, 4, 1, 6, -2, 3, 4, 2, 5, 1, 2, 3, 1, 6 };
            run.Run(board.Select((n, i) => "type Tile" + i + "/NumbieValue " + n).ToArray());
            // Opens the tutorial from the lobby and gives it four seconds.
            run.Run("touch ButtonTutorialLobby", "wait 4");
            return run;
        }

        [Fact]
        public void TutorialPlaysAgainstTheBotToTheEnd()
        {
            using (GameRun run = OpenTutorial())
            {
                run.Host.RealTime = false;
                run.Run("touch ButtonClose", "touch Tile1", "wait 1");
                Shows(run, "PopupNumbiesGameError/LabelText1", "KEY_NOT_FOUND - numbies.error20.1");
                run.Run("touch PopupNumbiesGameError/ButtonClose", "touch Tile10", "wait 10", "touch ButtonClose", "wait 12", "touch ButtonClose");
                // The tiles the player picks in turn. After each pick, time runs long enough for
                // the bot's reply and the tutorial popup, which is then closed.
                foreach (int tile in new[] { 0, 5, 15, 9, 3, 14, 4 })
                {
                    run.Run("touch Tile" + tile, "wait 20", "touch PopupNumbiesTutorial/ButtonClose");
                }
                // The tutorial ends with 28 points for the player and 18 for the bot.
                Shows(run, "PopupNumbiesEndGameTutorial/LabelPoints1", "28");
                Assert.Equal("18", Text(run, "PopupNumbiesEndGameTutorial/LabelPoints2"));
            }
        }

        [Fact]
        public void TutorialStartsARealMatch()
        {
            string room = "{\"room\": " + Room(false, Start) + "}";
            // room.play answers with game data and room.join with the room, so the real match
            // opens from the tutorial.
            using (GameRun run = OpenTutorial(r => { Replies("room.play", "{\"params\": {\"gameData\": " + GameData() + "}}")(r); Replies("room.join", room)(r); }))
            {
                run.Run("touch ButtonStartRealGame");
                Sent(run, "ext room.play {\"mode\":\"M1\"}");
                Sent(run, "ext room.join {\"id\":\"G1\"}");
                Assert.True(run.WaitFor(() => Application.loadedLevelName == "GameScene"), run.Log);
            }
        }
    }
}
