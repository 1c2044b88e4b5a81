/*
 * When touched, runs the base corner-button handling and then opens the configuration popup,
 * calling its Init.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio {
    public class SettingsCornerButton : CornerMenuButton {

        protected override void NotifyTouched() {
            
            base.NotifyTouched();

            OpenPopup<PopupConfiguration>(popup => {
                popup.Init();
            }, null, null);
        }
    }
}
