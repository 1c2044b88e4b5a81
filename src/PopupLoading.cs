/*
 * Loading popup that can't be closed by the player and keeps the scene's IsLoadingPopupOpen flag
 * set while any loading popup is open.
 */
using TaldaRio;
using UnityEngine;

public class PopupLoading : Popup
{
  private tk2dTextMesh labelText;
  private tk2dTextMesh labelOptionalMessage;

  protected override void OnAwake()
  {
    base.OnAwake();

    labelText = GetChildLabel("LabelText");
    labelOptionalMessage = GetChildLabel("LabelOptionalMessage");
    Closable = false;
    CurrentScene.IsLoadingPopupOpen = true;
  }

  protected override void OnDie()
  {
    base.OnDie();

    if(CurrentScene != null)
    {
      // Checks the flag again rather than clearing it, so another open loading popup keeps it
      // true.
      CurrentScene.IsLoadingPopupOpen = IsPopupOpen<PopupLoading>();
    }
  }

  /// <summary>
  /// Without a second argument the optional message is reset to empty text.
  /// </summary>
  public void SetText(string text, string optionalMessage = "")
  {
    labelText.text = text;
    SetOptionalMessage(optionalMessage);
  }

  public void SetOptionalMessage(string text)
  {
    labelOptionalMessage.text = text;
  }
}
