/*
 * Drives the login scene end to end through GameRun and checks results in two places. Backend.Log
 * holds the requests the client made to the backend's platform API, and GameServer.Log holds the
 * commands the game server got. Each test first waits until the login scene has asked for the
 * token's status, then touches buttons and types into fields, and Popups reports which Popup types
 * are open. Edit changes a copied data file before the start when a test needs a different backend
 * or server setting.
 */
using System.Linq;
using Servers;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// Type names of every Popup object found, so a test can check which popup is open.
        /// </summary>
        static string[] Popups()
        {
            return Object.FindObjectsOfType(typeof(Popup)).Select(p => p.GetType().Name).ToArray();
        }

        static bool Sent(string start)
        {
            // The scan runs under a lock on the log list itself.
            lock (Backend.Log)
            {
                return Backend.Log.Any(l => l.Contains(start));
            }
        }

        /// <summary>
        /// Replace changes nothing when the text is not found, and the test would then run on the
        /// sample setting.
        /// </summary>
        static void Edit(GameRun run, string file, string from, string to)
        {
            string path = System.IO.Path.Combine(run.Data, file);
            System.IO.File.WriteAllText(path, System.IO.File.ReadAllText(path).Replace(from, to));
        }

        static void WaitForStatusCheck(GameRun run)
        {
            // Waits up to 30 s for the status check, the same condition LogIn waits for before
            // touching anything.
            Assert.True(run.WaitFor(() => run.Log.Contains(":CONN: TalsaVik status"), 30), run.Log);
        }

        [Fact]
        public void LogInWithMailAndPasswordReachesPreLobby()
        {
            using (GameRun run = new GameRun())
            {
                run.LogIn();
                Assert.Contains(GameServer.Log, l => l.StartsWith("login Tester Game "));
                Assert.Contains(GameServer.Log, l => l.StartsWith("ext lobby.clientready"));
                // The token is kept for the next start, the password is not.
                Assert.True(TalsavikAuthentication.HasSavedTalsavikToken());
                Assert.False(PlayerPrefs.HasKey("PlayerPassword"));

                // Another login type while logged in ends this session and logs in with the new one.
                GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Facebook);
                // Waits WaitFor's default 20 s for the Facebook login; a logout must have been
                // sent as well.
                Assert.True(run.WaitFor(() => GameServer.Log.Any(l => l.StartsWith("login Facebook"))), run.Log);
                Assert.Contains(GameServer.Log, l => l == "logout");
            }
        }

        [Fact]
        public void EmptyMailAndWrongPasswordShowErrorsOnLoginScene()
        {
            using (GameRun run = new GameRun())
            {
                WaitForStatusCheck(run);
                // Only the password is typed before the second touch, so the login is refused
                // before any backend login request.
                run.Run("touch ButtonLogin", "wait 0.5", "type TextFieldPassword secret1", "touch ButtonLogin", "wait 0.5");
                Assert.Contains("PopupError", Popups());
                Assert.Contains("signuperrors.badlogin", run.Log);
                Assert.False(Sent("/api/platform/login/"));

                // With the mail filled in and a wrong password the backend is asked, and its
                // refusal shows PopupPasswordError.
                run.Run("type TextFieldMail test@example.com", "type TextFieldPassword wrong1", "touch PopupLogin/ButtonLogin");
                Assert.True(run.WaitFor(() => Popups().Contains("PopupPasswordError"), 10), run.Log);
                run.Run("wait 1");
                Assert.Equal("LoginScene", Application.loadedLevelName);
                // The scene stays and the game server never sees a login.
                Assert.DoesNotContain(GameServer.Log, l => l.StartsWith("login "));
            }
        }

        [Fact]
        public void SignUpLogsInWithTheNewAccount()
        {
            using (GameRun run = new GameRun())
            {
                WaitForStatusCheck(run);
                // The game server login then uses the new name Newbie.
                run.Run("touch ButtonSignUp", "wait 0.5", "type TextFieldMail new@example.com", "type TextFieldName Newbie",
                    "type TextFieldPassword abc12345", "touch ButtonCreate");
                Assert.True(run.WaitFor(() => Application.loadedLevelName == "PreLobbyScene", 30), run.Log);
                Assert.True(Sent("/api/platform/register/"));
                Assert.Contains(GameServer.Log, l => l.StartsWith("login Newbie Game "));
            }
        }

        [Fact]
        public void RecoverPasswordOfKnownAndUnknownMail()
        {
            using (GameRun run = new GameRun())
            {
                WaitForStatusCheck(run);
                // Known mail: the recovery message key is logged and the recover popup closes
                // within 5 s.
                run.Run("touch ButtonLogin", "wait 0.5", "touch ButtonRecoverPass", "wait 0.5", "type TextFieldEmail test@example.com", "touch ButtonSend");
                Assert.True(run.WaitFor(() => run.Log.Contains("popuppassrecover.message"), 10), run.Log);
                Assert.True(run.WaitFor(() => !Popups().Contains("PopupPassRecover"), 5));

                // Unknown mail: the error6 key is logged and the scene stays on login.
                run.Run("touch PopupLogin/ButtonRecoverPass", "wait 0.5", "type TextFieldEmail nobody@example.com", "touch ButtonSend");
                Assert.True(run.WaitFor(() => run.Log.Contains("psloginerror.error6"), 10), run.Log);
                Assert.Equal("LoginScene", Application.loadedLevelName);
            }
        }

        [Theory]
        [InlineData("ButtonFbLogin", "login Facebook")]
        [InlineData("ButtonGPlusLogin", "login Google")]
        public void SocialLogInReachesPreLobby(string button, string serverLogin)
        {
            // Each case touches one social button and expects the matching provider in the game
            // server login.
            using (GameRun run = new GameRun())
            {
                WaitForStatusCheck(run);
                run.Run("touch " + button);
                Assert.True(run.WaitFor(() => Application.loadedLevelName == "PreLobbyScene", 30), run.Log);
                Assert.Contains(GameServer.Log, l => l.StartsWith(serverLogin));
            }
        }

        [Fact]
        public void LostConnectionReconnectsFromThePopup()
        {
            using (GameRun run = new GameRun())
            {
                run.LogIn();
                // Counts earlier Tester logins so that the reconnect shows up as one more.
                int logins = GameServer.Log.Count(l => l.StartsWith("login Tester "));
                // Dropping the server's clients brings up PopupGeneric; accepting it logs in again
                // and closes the popup.
                GameServer.DropClients();
                Assert.True(run.WaitFor(() => Popups().Contains("PopupGeneric"), 10), run.Log);
                run.Run("touch PopupGeneric/ButtonAccept");
                Assert.True(run.WaitFor(() => GameServer.Log.Count(l => l.StartsWith("login Tester ")) > logins, 20), run.Log);
                Assert.True(run.WaitFor(() => !Popups().Contains("PopupGeneric"), 10), run.Log);
            }
        }

        [Fact]
        public void MaintenanceAndOldVersionShowTheirPopups()
        {
            // Two runs in turn, each on its own copied data; the first is disposed, restoring
            // static state, before the second starts.
            using (GameRun run = new GameRun(r => Edit(r, "backend/backend.json", "\"maintenance\": false", "\"maintenance\": true")))
            {
                WaitForStatusCheck(run);
                run.Run("touch ButtonFbLogin");
                Assert.True(run.WaitFor(() => Popups().Contains("PopupMaintenance"), 10), run.Log);
            }
            // A minimum device version of 2 shows PopupUpdateVersion and keeps the login scene.
            using (GameRun run = new GameRun(r => Edit(r, "gameserver.json", "\"minDeviceGameVersion\": 0", "\"minDeviceGameVersion\": 2")))
            {
                WaitForStatusCheck(run);
                run.Run("touch ButtonFbLogin");
                Assert.True(run.WaitFor(() => Popups().Contains("PopupUpdateVersion"), 10), run.Log);
                run.Run("wait 2");
                Assert.Equal("LoginScene", Application.loadedLevelName);
            }
        }

        [Fact]
        public void LogOutGoesBackToLoginScene()
        {
            using (GameRun run = new GameRun())
            {
                run.LogIn();
                run.Run("touch RightCornerMenuTemplate", "wait 1", "touch ButtonSettings", "wait 0.5", "touch ButtonLogout");
                // Waits for both the scene change and the logged logout result; both logs then
                // show the logout.
                Assert.True(run.WaitFor(() => Application.loadedLevelName == "LoginScene" && run.Log.Contains(":CONN: TalsaVik logout ok"), 20), run.Log);
                Assert.Contains(GameServer.Log, l => l == "logout");
                Assert.True(Sent("/api/platform/logout"));
            }
        }
    }
}
