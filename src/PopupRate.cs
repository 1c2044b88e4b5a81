/*
 * Asks the player to rate the app and remembers the answer. Rating, or choosing not to be asked
 * again, stores the current game version under "popupRateShowed". Rating then opens the app page,
 * and declining opens a thanks message. Choosing later only closes the popup, so nothing is
 * stored.
 */
using UnityEngine;
using TaldaRio;
using Sfs2X.Entities.Data;


public class PopupRate : Popup {

    protected override void OnAwake()
    {
        base.OnAwake();

        GetChildButton("ButtonClose").OnTouched += delegate(Button Button) { Close(); };
        GetChildButton("ButtonRate").OnTouched += delegate(Button Button) {
            PlayerPrefs.SetInt("popupRateShowed", gameClient.GameVersion);
            Utils.OpenAppPage();
            Close();
        };
        GetChildButton("ButtonDontShowAgain").OnTouched += delegate(Button Button) {
            PlayerPrefs.SetInt("popupRateShowed", gameClient.GameVersion);
            OpenPopup<PopupError>(
                (p) => {
                p.SetText(Locales.Instance.Get("PopupRate.feedback"));
                p.SetFeedback(PopupError.FeedbackType.Ok);
                });
            Close();
        };
        GetChildButton("ButtonLater").OnTouched += delegate(Button Button) { Close(); };       
    }
}
