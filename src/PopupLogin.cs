/*
 * Email and password login popup. It validates the input locally, shows a tagged loading popup
 * while TalsavikAuthentication runs, and on success retries the connection. Errors close the
 * loading popup and open an error popup.
 */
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
    // Prefills the email saved by the last attempt.
    GetChildWidget<TextField>("TextFieldMail").SetText(PlayerPrefs.GetString("savedEmail", string.Empty));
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
    // The email is saved before validation, so even rejected input is prefilled next time.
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
      // A wrong password gets its own popup type; every other error uses the generic one.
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
  /// Needs at least 5 characters, with at least one letter and one digit, and must not be in the
  /// list. Example: "abc12" passes, while "abc123" fails because it is listed.
  /// </summary>
  bool ValidatePassword()
  {
    var invalidPasswordList = new List<string>(){
      "1qaz2wsx",
      "123qwe",
      "abcd1234",
      "trustno1",
      "1q2w3e",
      "snoopy1",
      "adobe123",
      "abc123",
      "adobe1",
      "password1",
      "1q2w3e4r"
    };

    if (password.Length < 5)
    {
      return false;
    }
    if (!password.Any(char.IsLetter))
    {
      return false;
    }

    if (!password.Any(char.IsDigit))
    {
      return false;
    }


    if (invalidPasswordList.Contains(password))
    {
      return false;
    }
    return true;
  }

  bool ValidateMail()
  {
    var mailPattern = @"[A-Z0-9a-z._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,4}";

    return Regex.IsMatch(email, mailPattern);
  }

  void CloseLoadingPopup()
  {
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
