using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TaldaRio;
using Sfs2X.Entities.Data;
using UnityEngine;

public class PopupLogin : Popup
{
  string email = string.Empty;
  string password = string.Empty;

  protected override void OnStart()
  {
    base.OnStart();
    // The e-mail from the last attempt is filled in again, whether or not that login succeeded.
    GetChildWidget<TextField>("TextFieldMail").SetText(PlayerPrefs.GetString("savedEmail", string.Empty));
    // Handlers are assigned with = rather than +=, so running OnStart again replaces them instead
    // of stacking.
    GetChildButton("ButtonClose").OnTouched = delegate(Button Button)
    {
      Close();
    };
    GetChildButton("ButtonRecoverPass").OnTouched = delegate(Button Button)
    {
      OpenPopup<PopupPassRecover>();
    };
    GetChildButton("ButtonLogin").OnTouched = delegate(Button Button)
    {
      Login();
    };
    Closable = false;
  }

  void Login()
  {
    email = GetChildWidget<TextField>("TextFieldMail").GetText();
    password = GetChildWidget<TextField>("TextFieldPassword").GetText();
    // The e-mail is saved before validation, so even an invalid address is remembered.
    PlayerPrefs.SetString("savedEmail", email);

    if (ValidateMail() && ValidatePassword())
    {
      LoginPlayer();
    }
    else
    {
      OpenErrorPopup(Locales.GetInstance().Get("SignUpErrors.badLogin"));
    }
  }

  void LoginPlayer()
  {
    OpenPopupUnique<PopupLoading>(delegate(PopupLoading popup)
    {
      popup.SetText(Locales.GetInstance().Get("PopupLoading.connecting"));
    }, null, "PopupLoginLoading");
    TalsavikAuthentication.Login(email, password, delegate(TalsavikCredentials credentials)
    {
      Debug.Log("Login ok");
      // A successful login only reconnects with TalsaVik login; this popup is not closed here.
      GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.TalsaVik);
    }, delegate(TalsavikCredentials.Error error)
    {
      Debug.LogWarning("Login error: " + error.DebugText());
      CloseLoadingPopup();
      if (error.IsInvalidPassword())
      {
        OpenPasswordErrorPopup(Locales.Instance.Get(error.GetLocaleKey()));
      }
      else
      {
        OpenErrorPopup(Locales.Instance.Get(error.GetLocaleKey()));
      }
    });
  }

  /// <summary>
  /// At login any password given is sent; the strength rules apply at sign-up only.
  /// </summary>
  bool ValidatePassword()
  {
    return !string.IsNullOrEmpty(password);
  }

  bool ValidateMail()
  {
    var mailPattern = @"[A-Z0-9a-z._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,4}";

    return Regex.IsMatch(email, mailPattern);
  }

  void CloseLoadingPopup()
  {
    // The loading popup is closed by the same tag it was opened with in LoginPlayer.
    ClosePopup<PopupLoading>("PopupLoginLoading");
  }

  void OpenErrorPopup(string errMsg)
  {
    OpenPopup<PopupError>(delegate(PopupError p)
    {
      p.SetText(errMsg);
    });
  }

  void OpenPasswordErrorPopup(string errMsg)
  {
    OpenPopup<PopupPasswordError>(delegate(PopupPasswordError p)
    {
      p.SetText(errMsg);
    });
  }

}
