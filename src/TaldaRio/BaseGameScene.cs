/*
 * Base scene for game rooms. It holds the seat and turn state and maps seat indices to PlayerList
 * entries. It also sets up the corner menus and reacts to server messages for double-or-nothing,
 * currency deletions and tips. OnAwake asks for the server time and wires the tips button. OnStart
 * replays any cached player status, starts the campaigns coroutine and sets which menu buttons
 * show. RegisterServerCommands routes two extension responses and two events to private handlers,
 * and those handlers open popups or fire toasts.
 */
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TaldaRio {

    public abstract class BaseGameScene : Scene {

        /// <summary>
        /// Starts true, and its current value is passed to PopupExitGame.Init whenever the exit
        /// popup opens.
        /// </summary>
        protected bool gameStopped = true;
        /// <summary>
        /// Decides whether the left corner menu shows its manual-absent button in OnStart.
        /// </summary>
        public bool HasManualAbsent = true;
        /// <summary>
        /// Decides whether the right corner menu shows its chat button in OnStart.
        /// </summary>
        public bool HasChatButton = true;
        /// <summary>
        /// When true, OnCheckValidMessage accepts every chat message whatever its locale; when
        /// false, the base scene decides.
        /// </summary>
        public bool HasMultiLocaleChat = true;

        /// <summary>
        /// Filled lazily by UpdatePalomasMessages from locale entries matching
        /// PalomaTips.Messages.*, and kept once it holds any entries.
        /// </summary>
        public List<string> PalomasMessages = new List<string>();

        public long turnTimeGoal { get; protected set; }
        public long turnTimeProgressLeft { get; protected set; }
        public long turnTimeStart { get; protected set; }
        protected byte currentGameState;
        /// <summary>
        /// Seat index of the player whose turn it is; CurrentPlayer uses it to index PlayerList and
        /// IsLocalPlayerTurn() compares it with playerPosition.
        /// </summary>
        protected byte currentTurn;
        protected byte currentStep;
        protected bool gameStarted;
        protected bool gameEnded;
        /// <summary>
        /// Local player's seat index into PlayerList; any value outside the list makes LocalPlayer
        /// return null.
        /// </summary>
        protected int playerPosition;
        protected int numPlayersGame;
        protected int maxPlayersGame;
        protected float roomTimeTurn;
        protected bool requestActive;

        /// <summary>
        /// Holds the flag last passed to ExitGame.
        /// </summary>
        protected bool bLogoutOnRoomExit;

        // Game logic

        public bool IsGameStarted() {
            return gameStarted;
        }

        public bool IsGameStopped() {
            return gameStopped;
        }

        public bool IsGameEnded() {
            return gameEnded;
        }

        public UserVariables LocalPlayer {
            get {
                // Bounds check, so a seat of -1, or 4 with four players listed, gives null instead
                // of throwing.
                return (playerPosition >= 0 && playerPosition < PlayerList.Count)
                    ? PlayerList[playerPosition]
                    : null;
            }
        }

        public UserVariables CurrentPlayer {
            get {
                // currentTurn is a byte, so in practice only the upper bound can reject it.
                return (currentTurn >= 0 && currentTurn < PlayerList.Count)
                    ? PlayerList[currentTurn]
                    : null;
            }
        }

        /// <summary>
        /// Builds a new list on each call, keeping PlayerList order.
        /// </summary>
        public List<UserVariables> GetUsableUserVariablesList() {
            List<UserVariables> lst = new List<UserVariables>();
            for(int i = 0; i < PlayerList.Count; i++) {
                // Entries with a zero TalsavikId are left out of the usable list.
                if(PlayerList[i].TalsavikId != 0) {
                    lst.Add(PlayerList[i]);
                }
            }
            return lst;
        }

        protected override string GetChatWidgetName() {
            return "GameChat";
        }

        protected override bool OnCheckValidMessage(WidgetChat.LoggedChatMessage msg, string chatLocale) {
			return HasMultiLocaleChat ? true : base.OnCheckValidMessage(msg, chatLocale);
		}

        public override SceneType GetSceneType() {
            return SceneType.Game;
        }

        protected BaseGameScene() : base() { }

        public int NumPlayers {
            get {
                return numPlayersGame;
            }
        }

        public int MaxPlayers {
            get {
                return maxPlayersGame;
            }
        }

        public int PlayerPosition {
            get {
                return playerPosition;
            }
        }

        protected override void OnAwake() {
            base.OnAwake();

            gameClient.RequestServerTimeUpdate();

            // The tips button is hidden when the tip price is zero or negative; otherwise touching
            // it calls PalomasTips on the client.
            GetChildButton("ButtonTips").Map((b) => {
                if (gameClient.GetPalomasTipPrice() <= 0) {
                    b.SetActive(false);
                } else {
                    b.OnTouched = (bb) => {
                        gameClient.PalomasTips();
                    };
                }
            });
        }

        protected override void OnStart() {
            base.OnStart();
            // A player status command cached on the client is handled here as if it had just been
            // received.
            if (gameClient.CachedPlayerStatusCommand != null) {
                OnReceivedPlayerStatus(gameClient.CachedPlayerStatusCommand);
            }

            StartCoroutine(ShowCampaigns(2));

            // The two menus split the buttons between them: settings, booster, manual absent and
            // exit game go on the left, and invite, social, inbox and chat go on the right. Each
            // menu is set up only if it exists.
            if (LeftCornerMenu) {
                LeftCornerMenu.HasSettingsButton = true;
                LeftCornerMenu.HasInviteFriendsButton = false;
                LeftCornerMenu.HasGetSocialButton = false;
                LeftCornerMenu.HasInboxButton = false;
                LeftCornerMenu.HasChatButton = false;
                LeftCornerMenu.HasBoosterButton = true;
                LeftCornerMenu.HasTutorialButton = false;
                LeftCornerMenu.HasManualAbsentButton = HasManualAbsent;
                LeftCornerMenu.HasExitGameButton = true;
                LeftCornerMenu.HasAutoMarkButton = false;
                LeftCornerMenu.HasSortingButton = false;
                LeftCornerMenu.HasReorderButton = false;
            }

            if (RightCornerMenu) {
                RightCornerMenu.HasSettingsButton = false;
                RightCornerMenu.HasInviteFriendsButton = true;
                RightCornerMenu.HasGetSocialButton = true;
                RightCornerMenu.HasInboxButton = true;
                RightCornerMenu.HasChatButton = HasChatButton;
                RightCornerMenu.HasBoosterButton = false;
                RightCornerMenu.HasTutorialButton = false;
                RightCornerMenu.HasManualAbsentButton = false;
                RightCornerMenu.HasExitGameButton = false;
                RightCornerMenu.HasAutoMarkButton = false;
                RightCornerMenu.HasSortingButton = false;
                RightCornerMenu.HasReorderButton = false;
            }
        }

        protected override void RegisterServerCommands() {
            base.RegisterServerCommands();

            // Extension responses arrive as ISFSObject payloads, while the two events below arrive
            // as ServerCommand objects.
            SubscribeToServerExtension("doubleOrNothing.status", OnDoubleOrNothing);
            SubscribeToServerExtension("doubleOrNothing.execute", OnExecuteDoubleOrNothing);

            SubscribeToServerEvent("campaign.grantFastPromo", OnReceivedCampaignGrantFastPromo);
            SubscribeToServerEvent("lobby.deleteCurrency", OnReceivedDeleteCurrencyEvent);
        }

        private void OnReceivedDeleteCurrencyEvent(ServerCommand command) {
            // Only a non-null payload with valid set to true and a non-empty reason is forwarded,
            // with an amount that defaults to 0 when absent.
            SFSObject par = (SFSObject)command.SmartFoxEvent.Params["params"];
            if (par != null && par.GetBool("valid", false)) {
                string reason = par.GetString("reason", string.Empty);
                if (!string.IsNullOrEmpty(reason)) {
                    if (par.GetBool("valid", false)) {
                        OnReceivedDeleteCurrency(reason, par.GetLong("amount", 0L));
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for the reason tipsStewardess, compared case-insensitively, which
        /// triggers the tip feedback. Other reasons return false in the base class, so overrides
        /// can claim further reasons through the return value.
        /// </summary>
        protected virtual bool OnReceivedDeleteCurrency(string reason, long amount) {
            if (reason.Equals("tipsStewardess", StringComparison.InvariantCultureIgnoreCase)) {
                OnReceivedPalomasTips(amount);
                return true;
            }
            return false;
        }

        protected virtual void UpdatePalomasMessages() {
            // The locale lookup runs only while the list is null or empty, so a successful load is
            // reused on later calls.
            if (PalomasMessages == null || PalomasMessages.Count == 0) {
                PalomasMessages = PersistentSingleton<Locales, HideInHierarchy>.Instance.GetMatching(new Wildcard("PalomaTips.Messages.*", RegexOptions.IgnoreCase));
            }
        }

        public string GetPalomasMessage() {
            UpdatePalomasMessages();
            // With no matching locale entries the result is an empty string, which makes
            // OnReceivedPalomasTips skip the toast.
            return PalomasMessages.Count > 0 ? PalomasMessages.PickRandom() : string.Empty;
        }

        protected virtual void OnReceivedPalomasTips(long amount) {
            // The sound plays even when no message is available for the toast.
            PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlaySound("Common/Audio/launchTip");
            string msg = GetPalomasMessage();
            if (!string.IsNullOrEmpty(msg)) {
                Locales locales = PersistentSingleton<Locales, HideInHierarchy>.Instance;
                ToastManager.FireInfoToast(locales.Get("PalomaTips.Title"), msg);
            }
        }

        private void OnDoubleOrNothing(ISFSObject obj) {

            long nextWinl = obj.GetLong("nextWinl");
            int maxRepeat = obj.GetInt("maxRepeat");

            // A popup is scheduled one second later only for a positive next win; a value of zero
            // or less does nothing.
            if (nextWinl > 0) {
                StartCoroutine(OpenDoubleOrNothingPopup(nextWinl, 1f));
            }
        }

        private void OnExecuteDoubleOrNothing(ISFSObject obj) {
            bool result = obj.GetBool("result");
            int maxRepeat = obj.GetInt("maxRepeat");
            long wining = obj.GetLong("winl");
            long nexWinl = obj.GetLong("nextWinl");
            // Forwards the outcome, the amount won and the next possible win to the popup found by
            // name.
            this.GetWidget<PopupDoubleOrNothing>("PopupDoubleOrNothing").HandleResult(result, wining, nexWinl);
        }

        protected virtual IEnumerator OpenDoubleOrNothingPopup(long nextPrize, float delay) {
            yield return new WaitForSeconds(delay);

            // The search runs after the delay, so a popup already open under this name is not
            // opened a second time.
            var popup = GameObject.Find("PopupDoubleOrNothing");
            if (popup == null) {
                this.OpenPopup<PopupDoubleOrNothing>(p => {
                    p.Init(nextPrize, nextPrize);
                });
            }
        }

        public override bool OnBackButtonPressed() {
            // Back always goes through the exit popup and reports the press as handled.
            ExitGame();
            return true;
        }

        public virtual void ExitGame(bool bPendingLogout = false) {
            // Stored before the popup opens, so the flag is already set when the popup acts.
            bLogoutOnRoomExit = bPendingLogout;
            OpenPopupExitGame();
        }

        protected virtual void OpenPopupExitGame() {
            this.OpenPopup<PopupExitGame>(p => {
                p.Init(gameStopped);
            });
        }

        protected virtual void InitGame(int maxPlayers) { }

        public bool IsLocalPlayerTurn() {
            // Uses the current seat-index turn, so it resolves to the int overload.
            return IsLocalPlayerTurn(currentTurn);
        }

        public bool IsLocalPlayerTurn(int turn) {
            return playerPosition == turn;
        }

        /// <summary>
        /// This overload compares a Talsavik id, not a seat index; long and int arguments pick
        /// different checks.
        /// </summary>
        public bool IsLocalPlayerTurn(long turn) {
            // This overload compares a Talsavik id, not a seat index; long and int arguments pick
            // different checks.
            return gameClient.GetPlayerTalsavikId() == turn;
        }

        protected override void OnReceivedLobbyUserVariables(ServerCommand command) {
            base.OnReceivedLobbyUserVariables(command);
            // A temporary UserVariables is filled from the command only to read EconomicLogType.
            // The value LEAVE_EMPTY_GAME calls ShowLeaveEmptyGamePopup, which does nothing in this
            // base class.
            var user = new UserVariables(0);
            user.UpdateUser(command);
            if ("LEAVE_EMPTY_GAME".Equals(user.EconomicLogType))
                ShowLeaveEmptyGamePopup();
        }

        protected virtual void ShowLeaveEmptyGamePopup() { }
    }
}
