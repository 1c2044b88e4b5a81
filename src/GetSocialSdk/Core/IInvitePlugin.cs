/*
 * Extends the plugin contract with an invite operation that reports success, cancel or failure
 * through separate callbacks.
 */
using System;
using System.Collections.Generic;

namespace GetSocialSdk.Core
{
    public interface IInvitePlugin : IPlugin
    {
        void InviteFriends(string subject, string text, string referralDataUrl, byte[] image,
            Action<string, List<string>> onSuccess, Action onCancel, Action<Exception> onFailure);
    }
}
