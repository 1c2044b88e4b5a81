using System;
using System.Collections.Generic;
using Sfs2X.Core;
using SfsUser = Sfs2X.Entities.User;

namespace TaldaRio
{
    /// <summary>
    /// The game scene of the round-based games: it keeps PlayerList as one UserVariables per seat
    /// of the room (an empty seat has TalsavikId 0), filled from the users entering and leaving
    /// and from their "uc" variables, and tells OnPlayerListUpdated each time. The waiting-room,
    /// duel and manual-absent popups read its state.
    /// </summary>
    public abstract class GameScene : BaseGameScene
    {
        public event Action<List<UserVariables>> OnPlayerListUpdated;

        /// <summary> Set while the manual-absent popup is open. </summary>
        public bool ManualAbsentActive { get; set; }

        /// <summary> True in the room before the game has started. </summary>
        public bool IsWaitingForUsers
        {
            get { return !gameStarted && !gameEnded; }
        }

        /// <summary>
        /// Called when the duel popup that opens a game has finished its animation; a game starts
        /// its first turn from here.
        /// </summary>
        public virtual void OnDuelPopupFinished()
        {
        }

        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();

            SubscribeToServerEvent(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
            SubscribeToServerEvent(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
        }

        protected override void OnUserVariablesUpdate(ServerCommand command)
        {
            base.OnUserVariablesUpdate(command);
            SetPlayer(command.SmartFoxEvent.Params["user"] as SfsUser);
        }

        private void OnUserEnterRoom(ServerCommand command)
        {
            SetPlayer(command.SmartFoxEvent.Params["user"] as SfsUser);
        }

        private void OnUserExitRoom(ServerCommand command)
        {
            SfsUser user = command.SmartFoxEvent.Params["user"] as SfsUser;
            if (user != null && ClearSeatOf(user.Id))
                NotifyPlayerListUpdated();
        }

        /// <summary> Puts the user in the seat its "uc" variable names. </summary>
        protected void SetPlayer(SfsUser user)
        {
            if (user == null)
                return;

            UserVariables vars = new UserVariables(0);
            vars.UpdateUser(user);
            ClearSeatOf(user.Id);

            int seats = Math.Max(gameClient.GetMaxPlayersInRoom(), vars.Z + 1);
            while (PlayerList.Count < seats)
                PlayerList.Add(new UserVariables(PlayerList.Count));
            if (vars.Z >= 0)
                PlayerList[vars.Z] = vars;

            NotifyPlayerListUpdated();
        }

        private bool ClearSeatOf(int playerId)
        {
            int seat = PlayerList.FindIndex(p => p.PlayerId == playerId);
            if (seat < 0)
                return false;
            PlayerList[seat] = new UserVariables(seat);
            return true;
        }

        protected void NotifyPlayerListUpdated()
        {
            if (OnPlayerListUpdated != null)
                OnPlayerListUpdated(PlayerList);
        }
    }
}
