/*
 * Maintenance popup that can't be closed; Retry runs the caller's action and closes it, and Exit
 * quits the app.
 */
using System;
using TaldaRio;
using Sfs2X.Entities.Data;

public class PopupMaintenance : Popup
{
  public void Init(Action retry)
  {
    Closable = false;
    GetChildButton("ButtonRetry").OnTouched = delegate(Button x)
    {
      retry();
      Close();
    };
    GetChildButton("ButtonExit").OnTouched = delegate(Button x)
    {
      GameController.AppExit();
    };
  }

}
