/*
 * Shows the new level reached, friends one level below and one level above it, and any level-up
 * rewards. OnAwake wires the close, accept and share buttons, caches the reward sprites and
 * neighbour objects, and hides them all. InitPopup then turns on only what the server parameters
 * and friend list call for.
 */
using System.Collections.Generic;
using TaldaRio;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using UnityEngine;

public class PopupLevelUp : Popup
{
  private tk2dSprite coinsSprite, creditsSprite, itemSprite;
  Avatar avatarBefore;
  Avatar avatarAfter;
  tk2dTextMesh friendBeforeText;
  tk2dTextMesh friendAfterText;
  GameObject friendBeforeObj;
  GameObject friendAfterObj;
  GameObject levelBeforeObj;
  GameObject levelAfterObj;

  protected override void OnAwake()
  {
    base.OnAwake();

    Button closeButton = GetChildButton("ButtonClose");
    closeButton.OnTouched += delegate(Button Button)
    {
      Close();
    };

    Button acceptButton = GetChildButton("ButtonAccept");
    acceptButton.OnTouched += delegate(Button Button)
    {
      Close();
    };

    Button shareButton = GetChildButton("ButtonShare");
    shareButton.OnTouched += delegate(Button Button)
    {
      // The feed is posted only when the login check passes; no callback is given for the
      // reminder.
      if (CurrentScene.CheckFacebookLoginOrError("PopupSystem.FacebookShareReminder", null))
      {
        string gameName = Locales.GetInstance().Get("game.presentationName");
        string title = Locales.GetInstance().Get("PopupLevelUp.ShareTitle", new object[] { gameName, gameName });
        string caption = Locales.GetInstance().Get("PopupLevelUp.ShareDescription");
        FacebookController.PostFeed(title, caption);
      }
    };

    coinsSprite = GetChildSprite("SpriteRewardCoins");
    coinsSprite.gameObject.SetActive(false);
    creditsSprite = GetChildSprite("SpriteRewardCredits");
    creditsSprite.gameObject.SetActive(false);
    itemSprite = GetChildSprite("SpriteRewardItemBg");
    itemSprite.gameObject.SetActive(false);

    // These objects are found by name across the whole scene, not only among the popup's children.
    friendBeforeObj = GameObject.Find("SpriteUserBefore");
    friendAfterObj = GameObject.Find("SpriteUserAfter");
    levelBeforeObj = GameObject.Find("SpriteLevelBefore");
    levelAfterObj = GameObject.Find("SpriteLevelAfter");

    avatarBefore = friendBeforeObj.GetComponent<Avatar>();
    avatarAfter = friendAfterObj.GetComponent<Avatar>();
    friendBeforeText = GameObject.Find("LabelUserBeforeNick").GetComponent<tk2dTextMesh>();
    friendAfterText = GameObject.Find("LabelUserAfterNick").GetComponent<tk2dTextMesh>();

    friendBeforeObj.SetActive(false);
    friendAfterObj.SetActive(false);
    levelBeforeObj.SetActive(false);
    levelAfterObj.SetActive(false);
  }

  /// <summary>
  /// Reads the level from key "l" and the rewards from "ben". Example: at level 7, the first friend
  /// at level 6 fills the "before" slot; if no friend is at level 8, the "after" slot shows the
  /// plain number 8.
  /// </summary>
  public void InitPopup(SFSObject parameters, List<Friend> listFriends)
  {
    int level = parameters.GetInt("l");
    GetChildLabel("LabelLevel").text = level.ToString();

    bool foundFriendBefore = false;
    bool foundFriendAfter = false;
    foreach (Friend friend in listFriends)
    {
      if (!foundFriendBefore && level - 1 == friend.Level)
      {
        foundFriendBefore = true;
        friendBeforeObj.SetActive(true);
        friendBeforeText.text = friend.Nickname;
        GetChildLabel("LabelUserBeforeLevel").text = friend.Level.ToString();
        // The avatar uses a sorting order one below the tk2dSprite on the same object.
        avatarBefore.InitImage(friend.TalsavikId, 0.65f, 0.65f, 0, new Vector2(3.3f, 3.3f), "Game popups", avatarBefore.GetComponent<tk2dSprite>().SortingOrder - 1);
      }

      if (!foundFriendAfter && level + 1 == friend.Level)
      {
        foundFriendAfter = true;
        friendAfterObj.SetActive(true);
        friendAfterText.text = friend.Nickname;
        GetChildLabel("LabelUserAfterLevel").text = friend.Level.ToString();
        avatarAfter.InitImage(friend.TalsavikId, 0.65f, 0.65f, 0, new Vector2(3.3f, 3.3f), "Game popups", avatarAfter.GetComponent<tk2dSprite>().SortingOrder - 1);
      }

      // Stops scanning once both neighbour slots are filled; later friends at the same levels are
      // ignored.
      if (foundFriendBefore && foundFriendAfter)
      {
        break;
      }
    }
    // Without a friend at that level, a bare level badge takes the slot.
    if (!foundFriendBefore)
    {
      levelBeforeObj.SetActive(true);
      int newLevelBefore = level - 1;
      GameObject.Find("LabelLevelBefore").GetComponent<tk2dTextMesh>().text = string.Empty + newLevelBefore;
    }
    if (!foundFriendAfter)
    {
      levelAfterObj.SetActive(true);
      int newLevelAfter = level + 1;
      GameObject.Find("LabelLevelAfter").GetComponent<tk2dTextMesh>().text = string.Empty + newLevelAfter;
    }

    ISFSArray benefits = parameters.GetSFSArray("ben");
    if (benefits != null && benefits.Size() > 0)   // '{"u":1, "c":b.playerUCC.get(),"o":"!mx_receivelevelbenefit","p":b.getOs(), "l":lvl, "ben":[{k("p"),{k("de"),v::string("lobby.coins")},{k("int"),v::i32(5)}}]})).
    {
      // Each entry carries a key "de" and an amount "int". Coins and credits show "+amount", items
      // only show their sprite, and unknown keys are ignored.
      for (int i = 0; i < benefits.Size(); i++)
      {
        ISFSObject b = benefits.GetSFSObject(i);
        string de = b.GetUtfString("de");
        int intAux = b.GetInt("int");
        if (de != null)
        {
          if (de.Equals("lobby.coins"))
          {
            GetChildLabel("LabelRewardCoins").text = "+" + intAux;
            coinsSprite.gameObject.SetActive(true);
          }
          else if (de.Equals("lobby.credits"))
          {
            GetChildLabel("LabelRewardCredits").text = "+" + intAux;
            creditsSprite.gameObject.SetActive(true);
          }
          else if (de.Equals("lobby.item"))
          {
            itemSprite.gameObject.SetActive(true);
          }
        }
      }
    }
  }
}
