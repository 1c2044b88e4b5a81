/*
 * The lobby for one chosen world. It plays that world's music, sets which corner-menu buttons
 * show, swaps the background by WorldType and wires the back, create-game and play-now buttons.
 * Both the back button and the device back action clear WorldType before returning to
 * PreLobbyScene.
 */
using UnityEngine;
using TaldaRio;

public class NumbiesLobbyScene : NumbiesBaseLobbyScene {

  private tk2dSprite background;

  protected override void OnAwake() {
    base.OnAwake();
    background = GetChildSprite("Background");
  }

  protected override void OnStart() {
    base.OnStart();
		// The track name uses the enum's integer value; for example, a WorldType of 2 plays
		// "backgroundWorld2".
		AudioManager.GetInstance().PlayBackgroundMusic("Numbies/Audio/Music/backgroundWorld" + ((int) numbiesGameClient.WorldType), -1.0f);

    // Each setting checks for the menu first, because the scene may have no left or right corner
    // menu.
    if (LeftCornerMenu) LeftCornerMenu.HasSettingsButton = true;
    if (LeftCornerMenu) LeftCornerMenu.HasInviteFriendsButton = false;
    if (LeftCornerMenu) LeftCornerMenu.HasGetSocialButton = false;
    if (LeftCornerMenu) LeftCornerMenu.HasInboxButton = false;
    if (LeftCornerMenu) LeftCornerMenu.HasChatButton = false;
    if (LeftCornerMenu) LeftCornerMenu.HasBoosterButton = true;
    if (LeftCornerMenu) LeftCornerMenu.HasTutorialButton = false;
    if (LeftCornerMenu) LeftCornerMenu.HasManualAbsentButton = false;
    if (LeftCornerMenu) LeftCornerMenu.HasExitGameButton = false;
    if (LeftCornerMenu) LeftCornerMenu.HasAutoMarkButton = false;

    if (RightCornerMenu) RightCornerMenu.HasSettingsButton = false;
    if (RightCornerMenu) RightCornerMenu.HasInviteFriendsButton = true;
    if (RightCornerMenu) RightCornerMenu.HasGetSocialButton = false;
    if (RightCornerMenu) RightCornerMenu.HasInboxButton = true;
    if (RightCornerMenu) RightCornerMenu.HasChatButton = false;
    if (RightCornerMenu) RightCornerMenu.HasBoosterButton = false;
    if (RightCornerMenu) RightCornerMenu.HasTutorialButton = false;
    if (RightCornerMenu) RightCornerMenu.HasManualAbsentButton = false;
    if (RightCornerMenu) RightCornerMenu.HasExitGameButton = false;
    if (RightCornerMenu) RightCornerMenu.HasAutoMarkButton = false;
  }

  public override bool OnBackButtonPressed() {
    TravelToPreLobby();
    // Returning true marks the back action as handled.
    return true;
  }
  
  protected override void InitLobbyButtons() {
    base.InitLobbyButtons();

    ChangeBackground();

    GetButton("ButtonBack").OnTouched = (b) => {
      TravelToPreLobby();
    };
    GetChildButton("ButtonCreateGame").OnTouched = (b) => {
      RequestCreateGame();
    };
    GetChildButton("ButtonPlayNow").OnTouched = (b) => {
      RequestPlayNow();
    };
  }

  private void RequestCreateGame() {
    OpenPopup<PopupNumbiesCreateGame>("Numbies/Prefabs/Popups", (p) => {
      // The popup receives the world as an integer and the client's minimum coins for a game.
      p.Init((int) numbiesGameClient.WorldType, gameClient.MinCoinsGame);
    }); 
  }

  private void RequestPlayNow() {
    numbiesGameClient.RequestRoomPlay();
  }

  private void ChangeBackground() {
    // Wind, Earth and Fire load world collections 2, 3 and 4, the same ones the game scene loads
    // for modes "M2" to "M4". Other worlds keep the scene's background.
    switch (numbiesGameClient.WorldType) {
    case NumbiesGameClient.WorldTypes.Wind:
      tk2dSpriteCollectionData collectionData2 = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("BackgroundWorld2Collection");
      background.SetSprite(collectionData2, "background");
      break;
    case NumbiesGameClient.WorldTypes.Earth:
      tk2dSpriteCollectionData collectionData3 = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("BackgroundWorld3Collection");
      background.SetSprite(collectionData3, "background");
      break;
    case NumbiesGameClient.WorldTypes.Fire:
      tk2dSpriteCollectionData collectionData4 = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("BackgroundWorld4Collection");
      background.SetSprite(collectionData4, "background");
      break;
    }
  }

  private void TravelToPreLobby() {
    // Clears the selection so the pre-lobby starts with no world chosen.
    numbiesGameClient.WorldType = NumbiesGameClient.WorldTypes.None;
    TravelToScene("PreLobbyScene");
  }

  /// <summary>
  /// The empty body means nothing runs here when this hook is called.
  /// </summary>
  protected override void ShowCampaigns() {
    
  }
}
