/*
 * Turns connection and login outcomes into UI on the current scene: loading popups while a
 * connection job runs, a reconnect popup when the network fails, maintenance or update popups, or
 * a return to the login scene with a localized error. The "Connection-to-UI" notifiers choose
 * among these paths from error codes or maintenance status. The reconnect popup reopens itself two
 * seconds after it closes if no button was pressed and the connection is neither busy nor ready.
 * The tag "PopupReconnecting" both prevents duplicate reconnect popups and lets CloseLoadingPopups
 * close the popup.
 */
using System;
using System.Text.RegularExpressions;
using TaldaRio.Extensions;

using UnityEngine;

namespace TaldaRio
{
  public static class ConnectionUI
  {
    #region Reconnect

    static void ShowReconnectPopup()
    {
      Debug.Log("Displaying Reconnect Popup");

      Scene currentScene = GameController.Instance.CurrentScene;

      if(currentScene == null)
      {
        Debug.LogWarning("Current scene is null, not displaying Reconnect Popup");
        return;
      }

      // The tag checked here must match the tag passed to OpenPopup, or repeated network errors
      // would stack popups.
      if (currentScene.IsPopupOpen<PopupGeneric>("PopupReconnecting"))
      {
        Debug.Log("Reconnect Popup already open");
        return;
      }

      currentScene.OpenPopup<PopupGeneric>((p) => 
      {
        // Captured by all three button handlers, so closing through a button never starts the
        // reschedule loop; only a close without a button press can.
        bool actionTaken = false;

        p.OnOpen += (Popup _) => 
        {
          // A reconnect popup and a loading popup are not shown together: opening this one closes
          // the loading popup.
          currentScene.ClosePopup<PopupLoading>();
          return;
        };

        p.OnPreDestroy += (_) =>
        {
          // Any exception while reading the connection state is swallowed, so the popup's
          // destruction continues without rescheduling.
          try
          {
            TalsavikConnection conn = GameController.Instance.Connection;
            if (!actionTaken && !conn.HasRunningJob() && !conn.IsConnectionReady())
            {
              // The delayed call re-enters ShowReconnectPopup, which again checks for a current
              // scene and an already open tagged popup.
              GameController.Instance.WaitForSecondAndExec(2f, _ => ShowReconnectPopup());
            }
          }
          catch { };
        };

        p.Init(Locales.Instance.Get("PopupGeneric.ConnectionLostTitle"), Locales.Instance.Get("PopupGeneric.ConnectionLostDesc"), 2);
        // Accept retries the connection; Cancel disconnects to login and clears the token; Close
        // disconnects to login but keeps the token.
        p.buttonAccept.OnTouched = _ => {
          actionTaken = true;
          GameController.Instance.Connection.Retry();
          p.Close();
        };
        p.buttonCancel.OnTouched = _ => {
          actionTaken = true;
          GameController.Instance.Connection.ForceDisconnect(DisconnectionFlag.GoToLogin.True, DisconnectionFlag.ClearToken.True);
          p.Close();
        };
        p.buttonClose.OnTouched = _ => {
          actionTaken = true;
          GameController.Instance.Connection.ForceDisconnect(DisconnectionFlag.GoToLogin.True, DisconnectionFlag.ClearToken.False);
          p.Close();
        };
      }, 
      onPreDestroy: null, tag: "PopupReconnecting");
    }

    /// <summary>
    /// Outside the login scene it sets the error and travels to "LoginScene"; inside it, it only
    /// sets the error, with two extra flags.
    /// </summary>
    static void GoToLoginAndError(string key)
    {
      GameController.Instance.CurrentScene.Map((s) => 
      {
        if(!s.IsLogin)
        {
          s.SetFrontendError(Locales.Instance.Get(key), -1);
          s.TravelToScene("LoginScene");
        }
        else
        {
          s.SetFrontendError(Locales.Instance.Get(key), -1, false, true);
        }
      });
    }

    /// <summary>
    /// Used by JobFinished, NotifyMaintenance and NotifyOldVersion to clear loading, maintenance
    /// and reconnect popups before anything else is shown.
    /// </summary>
    static void CloseLoadingPopups()
    {
      GameController.Instance.CurrentScene.Map((s) => 
      {
        s.ClosePopup<PopupLoading>();
        s.ClosePopup<PopupMaintenance>();
        s.ClosePopup<PopupGeneric>("PopupReconnecting");
      });
    }
    #endregion

    #region UI - to - Connection
    public static void OpenLoadingPopup(TalsavikConnection.JobType jobType)
    {
      GameController.Instance.CurrentScene.Map((s) => 
      {
        // The login scene never shows these loading popups; job types without a case open nothing.
        if(s.IsLogin)
          return;

        switch(jobType)
        {
          case TalsavikConnection.JobType.Connect:
            s.OpenPopup<PopupLoading>((p) => p.SetText(Locales.Instance.Get("PopupLoading.connecting"), String.Empty));
          break;

          case TalsavikConnection.JobType.QuickReconnect:
            s.OpenPopup<PopupLoading>((p) => p.SetText(Locales.Instance.Get("PopupLoading.reconnecting"), String.Empty));
          break;

          case TalsavikConnection.JobType.MigrateHost:
            s.OpenPopup<PopupLoading>((p) => p.SetText(Locales.Instance.Get("PopupLoading.migrating"), String.Empty));
          break;

          case TalsavikConnection.JobType.Disconnect:
          case TalsavikConnection.JobType.SfsDisconnect:
            s.OpenPopup<PopupLoading>((p) => p.SetText(Locales.Instance.Get("PopupLoading.loading"), String.Empty));
          break;
        }
      });
    }

    public static void JobFinished()
    {
      CloseLoadingPopups();
    }

    #endregion

    #region Connection-to-UI
    public static void NotifySFSLoginError(short errorCode)
    {
      // Codes 1 to 3 lead to the reconnect popup; 4 and 11 map to banned; 5 and 7 to server full;
      // 6 to already logged in. Any other code, including 8 to 10, gets the generic error key.
      switch(errorCode)
      {
        case 0: // Old version
          NotifyOldVersion();
        break;
        case 1:
        case 2:
        case 3:
          NotifyNetworkError();
        break;
        case 4: // Banned
          GoToLoginAndError("LoginScene.Banned");
        break;
        case 5:
          GoToLoginAndError("LoginScene.ServerFull");
        break;
        case 6:
          GoToLoginAndError("LoginScene.AlreadyLoggedIn");
        break;
        case 7: // Server full
          GoToLoginAndError("LoginScene.ServerFull");
        break;
        case 11: // Banned
          GoToLoginAndError("LoginScene.Banned");
        break;
        case 8:
        case 9:
        case 10:
        default:
          GoToLoginAndError("PSLoginError.error3");
        break;
      }
    }

    public static void NotifyNetworkError()
    {
      Debug.Log(":CONN: Network error");

      ShowReconnectPopup();
    }

    public static void NotifyMaintenance()
    {
      GameController.Instance.CurrentScene.Map((s) => 
      {
        CloseLoadingPopups();

        // The maintenance popup receives Connection.Retry as its callback.
        s.OpenPopup<PopupMaintenance>((p) => p.Init(GameController.Instance.Connection.Retry));
      });
    }

    public static void NotifyFacebookError()
    {
      // Each platform notifier first drops that platform's stored login before returning to the
      // login scene.
      FacebookAuthentication.DestroyToken();
      GoToLoginAndError("LoginScene.FacebookError");
    }

    public static void NotifyGooglePlusError()
    {
      GPlusAuthentication.Disconnect();
      GoToLoginAndError("LoginScene.GooglePlusError");
    }

    public static void NotifyTalsavikAuthError()
    {
      TalsavikAuthentication.DestroyToken();
      GoToLoginAndError("PSLoginError.error1");
    }

    public static void NotifyPlatformAuthFailed(TalsavikConnection.LoginType loginType)
    {
      // A response with no maintenance value is treated as a network failure. Any value, whatever
      // its content, leads to the platform-specific auth error. Login types without a case do
      // nothing.
      TalsavikConnection.Req.RequestMaintenanceStatus((maintenance) => 
      {
        if(!maintenance.HasValue)
        {
          NotifyNetworkError();
          return;
        }

        switch(loginType)
        {
          case TalsavikConnection.LoginType.Facebook:
            NotifyFacebookError();
          break;
          case TalsavikConnection.LoginType.GooglePlus:
            NotifyGooglePlusError();
          break;
          case TalsavikConnection.LoginType.TalsaVik:
            NotifyTalsavikAuthError();
          break;
        }
      });
    }

    public static void NotifyCredentialsFailed(TalsavikConnection.LoginType loginType, TalsavikCredentials.Error error)
    {

      switch(error.ErrorCode)
      {
        case TalsavikCredentials.ErrorCode.ExpiredToken:
        case TalsavikCredentials.ErrorCode.InvalidToken:
          // Token problems first check maintenance status through NotifyPlatformAuthFailed instead
          // of going straight to login.
          NotifyPlatformAuthFailed(loginType);
        break;
        case TalsavikCredentials.ErrorCode.Maintenance:
          NotifyMaintenance();
        break;
        // Error with user info, go back to login
        case TalsavikCredentials.ErrorCode.UserCreationError:
        case TalsavikCredentials.ErrorCode.ExternalApiError: 
        case TalsavikCredentials.ErrorCode.InvalidUserPassword: 
        case TalsavikCredentials.ErrorCode.InvalidSession: 
        case TalsavikCredentials.ErrorCode.RepeatedEmail: 
        case TalsavikCredentials.ErrorCode.InvalidRegistrationData: 
        case TalsavikCredentials.ErrorCode.AlreadyLogged:
          GoToLoginAndError(error.GetLocaleKey());
        break;

        case TalsavikCredentials.ErrorCode.HTTPError:
          string errorMessage = error.ErrorMessage;

          // Server-side failures count as maintenance: a message containing "503" or
          // "ECONNREFUSED" opens the maintenance popup, while "404" leads to the reconnect popup.
          if(Regex.IsMatch(errorMessage, @"5\d\d") || errorMessage.Contains("ECONNREFUSED"))
          {
            NotifyMaintenance();
          }
          else
          {
            NotifyNetworkError();
          }
        break;
        case TalsavikCredentials.ErrorCode.ParseError:
        case TalsavikCredentials.ErrorCode.Unknown:
          NotifyNetworkError();
        break;
      }
    }

    public static void NotifyConfigurationFailed(TalsavikConfiguration.Maintenance? maintenance)
    {
      // Only the presence of a maintenance value is checked here, not its content.
      if(maintenance.HasValue)
      {
        NotifyMaintenance();
      }
      else
      {
        NotifyNetworkError();
      }
    }

    public static void NotifyConnectionLost()
    {
      ShowReconnectPopup();
    }

    public static void NotifyOldVersion()
    {
      GameController.Instance.CurrentScene.Map((s) =>
      {
        CloseLoadingPopups();
        s.OpenPopup<PopupUpdateVersion>((x) => x.Init());
      });
    }
    #endregion
  }
}
