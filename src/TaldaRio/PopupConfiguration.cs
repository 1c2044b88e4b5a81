using UnityEngine;
using TaldaRio.Extensions;
using PriroVio;

namespace TaldaRio
{
    /// <summary>
    /// The settings popup of the corner menu: music, sound effects and push notifications on or
    /// off, and logging out.
    /// </summary>
    public class PopupConfiguration : Popup
    {
        public void Init()
        {
            GetChildButton("ButtonClose").Map(b => b.OnTouched = _ => Close());

            AudioManager audio = PersistentSingleton<AudioManager, ShowInHierarchy>.Instance;
            PushController push = PSPluginController.Instance != null ? PSPluginController.Instance.PushController : null;

            InitCheckBox("CheckBoxMusic", audio != null && audio.IsMusicEnabled(), value => audio.Map(a => a.SetMusicEnabled(value)));
            InitCheckBox("CheckBoxSound", audio != null && audio.IsSfxEnabled(), value => audio.Map(a => a.SetSfxEnabled(value)));
            InitCheckBox("CheckBoxNotifications", push != null && push.NotificationsEnabled, value => push.Map(p => p.NotificationsEnabled = value));

            GetChildButton("ButtonLogout").Map(b => b.OnTouched = _ =>
            {
                Close();
                // Logging out drops the stored token, so the login scene asks for an account.
                GameController.Instance.Connection.ForceDisconnect(DisconnectionFlag.GoToLogin.True, DisconnectionFlag.ClearToken.True);
            });
        }

        private void InitCheckBox(string name, bool value, System.Action<bool> onChanged)
        {
            CheckBox checkBox = GetChildWidget<CheckBox>(name);
            if (checkBox == null)
                return;
            checkBox.SetChecked(value, false);
            // The box has toggled itself when OnTouched runs.
            checkBox.OnTouched = b => onChanged(checkBox.IsChecked());
        }
    }
}
