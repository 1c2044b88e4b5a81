using Sfs2X.Entities.Data;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// Lets the player pick a new nickname. The name is checked locally, then with a test request
    /// ("lobby.changeNickname" with test true) and only then changed for real; the server answers
    /// a name it refuses with error=true, which reaches the scene's "error" handler instead.
    /// </summary>
    public class PopupChangeNick : Popup
    {
        public const int MIN_LENGTH = 3;
        public const int MAX_LENGTH = 16;

        private int uses = -1;
        private bool testing;
        private string pendingNick;

        /// <summary>
        /// uses is how many changes the player's item still allows; -1 when the change is free.
        /// </summary>
        public void Init(int uses)
        {
            this.uses = uses;

            GetChildButton("ButtonClose").Map(b => b.OnTouched = _ => Close());
            GetChildButton("ButtonAccept").Map(b => b.OnTouched = _ => SendNick());

            tk2dTextMesh labelUses = GetChildLabel("LabelUses");
            if (labelUses != null)
            {
                labelUses.gameObject.SetActive(uses >= 0);
                labelUses.text = Locales.GetInstance().Get("PopupChangeNick.Uses", uses);
            }
        }

        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();
            SubscribeToServerExtension("lobby.changeNickname", OnReceivedChangeNickname);
        }

        private void SendNick()
        {
            TextField field = GetChildWidget<TextField>("TextFieldNick");
            string nick = field == null || field.GetText() == null ? string.Empty : field.GetText().Trim();

            if (nick.Length < MIN_LENGTH || nick.Length > MAX_LENGTH)
            {
                ShowErrorMessage("PopupChangeNick.InvalidLength", PopupError.FeedbackType.Error);
                return;
            }
            if (uses == 0)
            {
                ShowErrorMessage("PopupChangeNick.NoUses", PopupError.FeedbackType.Error);
                return;
            }

            pendingNick = nick;
            testing = true;
            gameClient.RequestChangeNickName(nick, true);
        }

        private void OnReceivedChangeNickname(ISFSObject obj)
        {
            if (string.IsNullOrEmpty(pendingNick))
                return;

            if (testing)
            {
                // The name is free: now it is changed for real.
                testing = false;
                gameClient.RequestChangeNickName(pendingNick, false);
                return;
            }

            pendingNick = null;
            // The cached name is the old one; the next read takes the new name from SmartFox.
            gameClient.ClearPlayerCache();
            ShowErrorMessage("PopupChangeNick.Changed", PopupError.FeedbackType.Ok);
            Close();
        }
    }
}
