/*
 * Supplies an invite plugin whose InviteFriends ignores the subject, text, link and image and
 * opens the game's PopupInviteFriends popup instead, handing it only the three result callbacks.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using UnityEngine;
using GetSocialSdk.Core;

namespace TaldaRio.Extensions {

    public class FacebookInvitePlugin : IInvitePlugin, IPlugin {

        public FacebookInvitePlugin() {}

        public void InviteFriends(string subject, string text, string referralDataUrl, byte[] image, Action<string, List<string>> onSuccess, Action onCancel, Action<Exception> onFailure) {
            GameController.GetCurrentScene().OpenPopup<PopupInviteFriends>(
                (p) => p.Init(onSuccess, onCancel, onFailure, null),
                null,
                null);
        }

        /// <summary>
        /// Reports availability on every device.
        /// </summary>
        public bool IsAvailableForDevice() {
            return true;
        }
    }
}
