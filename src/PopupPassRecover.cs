/*
 * Lets the player ask for a password recovery mail. The send button reads the e-mail field and
 * checks it against a pattern. A matching text goes to TalsavikAuthentication.Recover, and a text
 * that does not match opens an error popup. The email field carries the text from PassRecover to
 * the validation and the request.
 */
using UnityEngine;
using TaldaRio;
using System.Text.RegularExpressions;

public class PopupPassRecover : Popup {

    private string email;

    protected override void OnStart()
    {
        base.OnStart();

        GetChildButton("ButtonClose").OnTouched = delegate(Button x) { Close(); };
        GetChildButton("ButtonSend").OnTouched = delegate(Button x) { PassRecover(); };
    }

    private void PassRecover()
    {
        email = this.GetChildWidget<TextField>("TextFieldEmail").GetText();

        if (ValidateMail())
        {
           RequestPasswordRecoveryMail();                   
        }
        else
        {
            OpenErrorPopup(Locales.Instance.Get("SignUpErrors.mail"));
        }
    }

    private void RequestPasswordRecoveryMail() {

        TalsavikAuthentication.Recover(email,
        () => {
            Debug.Log("Recovery OK");
            // On success this popup closes from inside the setup callback of the neutral message
            // popup, after its text and feedback are set.
            base.OpenPopup<PopupError>(
            (x) => {
                x.SetText(Locales.Instance.Get("PopupPassRecover.message"));
                x.SetFeedback(PopupError.FeedbackType.Neutral);
                Close();
            });
        },
        (TalsavikCredentials.Error error) => {
            Debug.Log("Registration ERROR. <code:" + error + ">");
            // The error popup text comes from the error's own locale key, and this popup closes as
            // well.
            OpenErrorPopup(Locales.Instance.Get(error.GetLocaleKey()));
            Close();
        });
    }

    private bool ValidateMail()
    {
        // IsMatch succeeds when any part of the text fits the pattern, since it has no ^ or $
        // anchors. A last label of 2 to 4 letters is required after the final dot.
        Regex regex = new Regex("[A-Z0-9a-z._%+-]+@[A-Za-z0-9.-]+\\.[A-Za-z]{2,4}");
        return regex.IsMatch(this.email);
    }

    private void OpenErrorPopup(string errMsg)
    {
        OpenPopup<PopupError>((p) => { p.SetText(errMsg); });
    }
}
