/*
 * Shows the player's invitable Facebook friends in pages, lets them pick who to invite, and sends
 * the invitations in batches. Init wires the invite button, stores the caller's callbacks and
 * either loads friends at once or waits for the "OnFacebookLoginComplete" server event. The loaded
 * list drives RefreshSocialUI, then InitFriendsList, ParseFriends and DrawFriends, which fill
 * reusable row widgets from listFacebookFriends starting at posFriendList. Selection is kept on
 * each FacebookFriend, so InviteFriends can read it after paging. ProcessInviteQueue then sends
 * each batch, reports success or cancel, and closes the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Facebook;
using Facebook.MiniJSON;
using TaldaRio;
using UnityEngine;

public class PopupInviteFriends : Popup
{
  /// <summary>
  /// Prefab cloned once for each slot under "VirtualListFriends" to make the visible rows.
  /// </summary>
  public GameObject InviteFriendsFriendWidget;
  private CheckBox checkBoxSelectAll;
  private List<InviteFriendsFriendWidget> listFriendsWidget;
  private List<FacebookFriend> listFacebookFriends;
  /// <summary>
  /// Index into listFacebookFriends of the first visible row; the arrow buttons move it by
  /// NUM_PLAYERS.
  /// </summary>
  private int posFriendList;
  private Button buttonLeft;
  private Button buttonRight;
  private Action<String, List<String>> onInviteSuccess;
  private Action onInviteCancel;
  private Action<Exception> onInviteFailure;
  /// <summary>
  /// Page step for the arrow buttons and the right-arrow test; the number of rows comes from the
  /// slot children instead.
  /// </summary>
  private static int NUM_PLAYERS = 6;

  /// <summary>
  /// Id batches of at most 50 built by InviteFriends and consumed by ProcessInviteQueue.
  /// </summary>
  private List<List<String>> friendsToInvite;
  /// <summary>
  /// Guards against loading the list a second time when the login event arrives after Init already
  /// loaded it.
  /// </summary>
  private bool isLoggedIn;

  protected override void OnAwake()
  {
    base.OnAwake();

    Button closeButton = GetChildButton("ButtonClose");
    closeButton.OnTouched += delegate(Button Button)
    {
      // Closing by the X counts as a cancel for the caller before the popup goes away.
      this.OnInviteCancel();
      Close();
    };

    checkBoxSelectAll = GetChildCheckBox("CheckBoxSelectAll");
    checkBoxSelectAll.OnTouched += delegate(Button CheckBox)
    {
      this.CheckAll();
    };

    buttonRight = GetChildButton("ButtonRight");
    buttonRight.OnTouched += delegate(Button Button)
    {
      this.ButtonRightPressed();
    };

    buttonLeft = GetChildButton("ButtonLeft");
    buttonLeft.OnTouched += delegate(Button Button)
    {
      this.ButtonLeftPressed();
    };
  }

  protected override void RegisterServerCommands()
  {
    base.RegisterServerCommands();
    SubscribeToServerEvent("OnFacebookLoginComplete", OnFacebookLoginComplete);
  }

  /// <summary>
  /// Loads friends only on the first transition to logged in, so repeated login events don't
  /// rebuild the list.
  /// </summary>
  protected virtual void OnFacebookLoginComplete(ServerCommand command)
  {
    if (!isLoggedIn && FacebookController.IsLoggedIn)
    {
      isLoggedIn = true;
      RefreshSocialUI();
    }
  }

  public void Init(Action<String, List<String>> onSuccess = null, Action onCancel = null, Action<Exception> onFailure = null, Action<bool> callback = null)
  {
    Button inviteButton = GetChildButton("ButtonInvite");
    // Each Init call adds another handler to the invite button. A missing callback is replaced by
    // a no-op so SendInvitation always receives a delegate.
    inviteButton.OnTouched += delegate(Button Button)
    {
      if (callback != null)
      {
        InviteFriends(callback);
      }
      else
      {
        InviteFriends(delegate(bool res) { });
      }
    };
    this.listFriendsWidget = new List<InviteFriendsFriendWidget>(NUM_PLAYERS);
    posFriendList = 0;
    this.onInviteSuccess = onSuccess;
    this.onInviteCancel = onCancel;
    this.onInviteFailure = onFailure;
    // The friends panel stays hidden and a loading text shows until RefreshSocialUI has data to
    // display.
    this.transform.FindChild("PanelFriends").gameObject.SetActive(false);
    GetChildLabel("LabelFacebook").text = Locales.GetInstance().Get("PopupInviteFriends.LoadingFriends");

    // Comprobar la conexion a facebook o mostrar un popup de error
    if (CurrentScene.CheckFacebookLoginOrError("PopupSystem.FacebookLoginReminder", delegate(bool accept)
                                                        {
      if (!accept) {
          GetChildLabel("LabelFacebook").text = Locales.GetInstance().Get("PopupInviteFriends.FailedToLoadFriends");
      }
      Closable = true;
    }))
    {
      isLoggedIn = true;
      RefreshSocialUI();
    }
    else
    {
      Closable = false;
    }
  }

  /// <summary>
  /// True centers the title at local (0, 221); false copies the local position of the scene object
  /// "VirtualTitlePosition", which GameObject.Find looks up across the whole scene.
  /// </summary>
  private void AdjustTitleLable(bool center)
  {
    tk2dTextMesh titleLabel = GetChildLabel("LabelTitle");
    if (center)
    {
      titleLabel.transform.localPosition = new Vector2 { y = 221 };
    }
    else
    {
      GameObject tempVirtualTitlePosition = GameObject.Find("VirtualTitlePosition");
      titleLabel.transform.localPosition = tempVirtualTitlePosition.transform.localPosition;
    }
  }
  private void RefreshSocialUI()
  {
    // Skips the work when the popup is already closing, since the asynchronous friend request
    // would otherwise update a popup that is going away.
    if (IsClosing)
    {
      return;
    }
    AdjustTitleLable(true);

    // Mostrar los amigos y leer el servidor de Facebook
    if (GameController.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook)
    {
      GetChildLabel("LabelFacebook").text = Locales.GetInstance().Get("PopupInviteFriends.LoadingFriends");
      GameController.GetInstance().FBController.ListInvitableFriends(delegate(FBResult response)
      {
        // The text is parsed only when the response has no error and its text is non-empty. Any
        // other case, or a "data" entry that isn't a list, leaves friends null and shows the error
        // text.
        var responseParsed = String.IsNullOrEmpty(response.Error) ? !String.IsNullOrEmpty(response.Text) ? Json.Deserialize(response.Text) as Dictionary<string, object> : null : null;
        var friends = responseParsed != null ? responseParsed["data"] as List<object> : null;

        if (friends == null)
        {
          GetChildLabel("LabelFacebook").text = Locales.GetInstance().Get("PopupInviteFriends.LoadingFriendsError");
          AdjustTitleLable(true);
        }
        else if (friends.Count > 0)
        {
          this.transform.FindChild("PanelFacebook").gameObject.SetActive(false);
          this.transform.FindChild("PanelFriends").gameObject.SetActive(true);
          // The order matters: rows must exist before DrawFriends fills them, and the list must be
          // parsed before CheckAll can select every friend.
          InitFriendsList();
          ParseFriends(friends);
          DrawFriends();
          // Every friend starts out selected, so pressing invite without changes invites everyone.
          checkBoxSelectAll.Check(true);
          CheckAll();
          AdjustTitleLable(false);
        }
        else
        {
          GetChildLabel("LabelFacebook").text = Locales.GetInstance().Get("PopupInviteFriends.NoInvitableFriends");
        }
      }
                                       , delegate() {
        GetChildLabel("LabelFacebook").text = Locales.GetInstance().Get("PopupInviteFriends.FailedToLoadFriends");
      });
    }
  }

  private void ParseFriends(List<object> friends)
  {
    listFacebookFriends = new List<FacebookFriend>(friends.Count);
    // Each record is expected to be a JSON object; the FacebookFriend constructor reads its
    // fields.
    foreach (Dictionary<string, object> record in friends)
    {
      var newFriend = new FacebookFriend(record);
      listFacebookFriends.Add(newFriend);
    }

    // Conteo de amigos actuales en la pantalla de Invitar amigos
    GetChildLabel("FriendsNum").text = gameClient.Player.Friends.Count.ToString();
  }

  private void InitFriendsList()
  {
    foreach (Transform transf in transform.FindChild("PanelFriends").FindChild("VirtualListFriends"))
    {
      // One row is made for each child slot, so the slot count sets the page size on screen.
      GameObject newElement = InstantiateObject(InviteFriendsFriendWidget, transf);
      newElement.transform.position = transf.transform.position;
      newElement.transform.localScale = Vector3.one;

      InviteFriendsFriendWidget friend = newElement.GetComponent<InviteFriendsFriendWidget>();
      friend.gameObject.SetActive(false);

      listFriendsWidget.Add(friend);
    }
  }
  private void DrawFriends()
  {
    UpdateButtonsState();
    int i = posFriendList;
    // Rows past the end of the list are hidden, but i still advances so each row keeps the index
    // of its own slot. Example: with 14 friends and posFriendList 12, two rows show friends 12 and
    // 13 and the rest are hidden.
    foreach (InviteFriendsFriendWidget friend in listFriendsWidget)
    {
      if (listFacebookFriends.Count > i)
      {
        friend.gameObject.SetActive(true);
        friend.Init(listFacebookFriends[i], defaultZ, i);
        i++;
      }
      else
      {
        friend.gameObject.SetActive(false);
        i++;
      }
    }
  }
  private void UpdateButtonsState()
  {
    buttonLeft.gameObject.SetActive(posFriendList > 0);
    // The right arrow shows only when friends remain beyond this page. Example: 14 friends at
    // position 6 gives 14 > 12, so it shows; at position 12 it hides because 14 > 18 is false.
    buttonRight.gameObject.SetActive(listFacebookFriends.Count > posFriendList + NUM_PLAYERS);
  }

  /// <summary>
  /// Checkea (selecciona) o deschequea a todos los amigos de la lista.
  /// </summary>
  private void CheckAll()
  {
    // Does nothing until the list has loaded, because the checkbox can be touched before then.
    if (listFacebookFriends != null)
    {
      bool selectAll = checkBoxSelectAll.IsChecked();
      foreach (FacebookFriend facebookFriend in listFacebookFriends)
      {
        // Both the data and the visible rows are updated, so pages drawn later show the same
        // state.
        facebookFriend.Select(selectAll);
      }
      foreach (InviteFriendsFriendWidget friend in listFriendsWidget)
      {
        friend.Select(selectAll);
      }
    }
  }

  /// <summary>
  /// Invita a los amigos seleccionados.
  /// </summary>
  /// <param name="callback">Callback.</param>
  private void InviteFriends(Action<bool> callback)
  {
    friendsToInvite = new List<List<String>> ();
    List<string> fbFriends = new List<string>();
    List<string> totalFriendsInvited = new List<string>();
    int amountOfFriendsOnThisList = 0;
    foreach (FacebookFriend fFriend in listFacebookFriends)
    {
      if (fFriend.selected)
      {
        fbFriends.Add(fFriend.id);
        totalFriendsInvited.Add(fFriend.id);
        amountOfFriendsOnThisList++;
      }
      // Ids are split into batches of 50. Example: 120 selected friends give batches of 50, 50 and
      // 20, and totalFriendsInvited keeps all 120.
      if (amountOfFriendsOnThisList == 50)
      {
        friendsToInvite.Add(fbFriends);
        fbFriends = new List<String>();
        amountOfFriendsOnThisList = 0;
      }
    }
    // The last partial batch is added here; with no selection friendsToInvite stays empty.
    if (amountOfFriendsOnThisList != 0)
    {
      friendsToInvite.Add(fbFriends);
    }

    StartCoroutine(ProcessInviteQueue(callback, totalFriendsInvited));

  }

  private IEnumerator ProcessInviteQueue(Action<bool> callback, List<String> totalFriendsInvited)
  {
    int timesToSendInvitation = friendsToInvite.Count;
    List<string> listToSend = new List<string>();
    for (int i = 0; i < timesToSendInvitation; i++)
    {
      // Waits in half-second steps until the previous send finishes, so only one invitation
      // request runs at a time.
      while (GameController.GetInstance().FBController.isSendingInvitation)
      {
        yield return new WaitForSeconds(0.5f);
      }
      listToSend = friendsToInvite[i];
      // The same callback is passed for every batch. ToArray copies the ids, so clearing
      // listToSend afterwards doesn't change what was sent.
      GameController.GetInstance().FBController.SendInvitation(Locales.GetInstance().Get("Facebook.Invitation"), listToSend.ToArray(), callback);
      listToSend.Clear();
    }
    // The outcome is reported as soon as the last batch has been passed to SendInvitation, without
    // waiting for its result; an empty selection counts as a cancel.
    if (totalFriendsInvited.Count > 0)
    {
      OnInviteSuccess(String.Empty, totalFriendsInvited);

    }
    else
    {
      OnInviteCancel();
    }
    Close();
    yield return null;
  }

  /// <summary>
  /// Gets the number friends selected.
  /// </summary>
  /// <returns>The number friends checked.</returns>
  private int GetNumFriendsChecked()
  {
    int nFriends = 0;
    foreach (FacebookFriend facebookFriend in listFacebookFriends)
    {
      if (facebookFriend.selected)
      {
        nFriends++;
      }
    }
    return nFriends;
  }

  /// <summary>
  /// Boton Izquierda Pulsado.
  /// </summary>
  private void ButtonLeftPressed()
  {
    posFriendList -= NUM_PLAYERS;
    DrawFriends();
  }

  /// <summary>
  /// Boton Derecha Pulsado.
  /// </summary>
  private void ButtonRightPressed()
  {
    posFriendList += NUM_PLAYERS;
    DrawFriends();
  }

  private void OnInviteSuccess(String requestId, List<String> to)
  {
    Debug.Log(String.Format("????? OnInviteSuccess id {0}, send to {1}", requestId, to.Count));
    // Tells the game client how many ids were invited before the caller's own callback runs;
    // requestId is empty when called from the queue.
    if (gameClient.OnFriendsInvited != null)
    {
      gameClient.OnFriendsInvited.Invoke(to.Count);
    }
    if (onInviteSuccess != null)
    {
      onInviteSuccess(requestId, to);
    }
  }

  private void OnInviteCancel()
  {
    Debug.Log(String.Format("????? OnInviteCancel"));
    if (onInviteCancel != null)
    {
      onInviteCancel();
    }
  }

  private void OnInviteFailure(Exception exception)
  {
    Debug.Log(String.Format("????? OnInviteFailure"));
    if (onInviteFailure != null)
    {
      onInviteFailure(exception);
    }
  }
}
