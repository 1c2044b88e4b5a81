/*
 * Shows a timed campaign popup built from a server SFS object. Init reads the finish time, wires
 * the buttons and hides the popup, then ShowCampaign fills in either a generic image banner or up
 * to two pack widgets. If anything was filled in, a coroutine waits for pending downloads and for
 * system, loading and daily-bonus popups to close, then opens the popup through base.Open, since
 * Open itself does nothing. OnUpdate counts the time down and closes the popup when it runs out.
 * Close(bool) reports the outcome and the campaign id to the server.
 */
using UnityEngine;
using System;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using System.Collections;

public class PopupCampaign : Popup {

  public ISFSObject Campaign { get; protected set; }

  public long RemainingTime { get; protected set; }

  bool isGeneric;
  public bool IsGeneric {
    get {
      return this.isGeneric;
    }
    private set {
      this.isGeneric = value;
    }
  }

  public tk2dTextMesh LabelPrice { get; protected set; }
  public tk2dTextMesh LabelOldPrice { get; protected set; }
  public tk2dTextMesh LabelRemainingTime { get; protected set; }
  public tk2dTextMesh LabelRemainingTimeTitle { get; protected set; }

  public void Init(ISFSObject campaign, long serverTime) {

    LabelRemainingTime = GetChildLabel("LabelTimerValue");
    LabelRemainingTimeTitle = GetChildLabel("LabelTimerTitle");
    // A missing "df" key means 0, which UpdateRemainingTime treats as a campaign with no end.
    var dateFinish = campaign.ContainsKey("df") ? campaign.GetLong("df") : 0;
    UpdateRemainingTime(dateFinish, serverTime);

    GetChildButton("ButtonClose").OnTouched = delegate(Button x) {
      Close(false);
    };
    var buttonBuy = GetChildButton("ButtonBuy");
    if(buttonBuy)
      GetChildButton("ButtonBuy").OnTouched = delegate(Button x) {
        gameClient.RequestCurrencyPacks(0);
        this.Close(true);
      };

    // The popup stays hidden and not closable until ShowCampaign's coroutine calls OpenCampaign.
    // Open shows a hidden popup again only when it is stackable, as the campaign prefabs are.
    this.Closable = false;
    this.isStackable = true;
    gameObject.SetActive(false);
    Campaign = campaign;

    ShowCampaign();
  }

  public override void Open() {
    // DON'T OPEN, WAIT FOR ALL BANNERS TO BE DOWNLOADED
  }
  private void OpenCampaign() {
    base.Open();
  }

  protected void UpdateRemainingTime(long dateFinish, long serverTime) {
    if(dateFinish == 0) {
      LabelRemainingTimeTitle.gameObject.SetActive(false);
      this.RemainingTime = 10000000; // Just need to be a big number
      return;
    }

    // The result is in milliseconds, since OnUpdate subtracts deltaTime times 1000 from it.
    this.RemainingTime = dateFinish - serverTime;
  }

  protected override void OnUpdate() {
    base.OnUpdate();

    // A value that is already zero or negative stops all countdown work in this method.
    if(this.RemainingTime <= 0)
      return;

    this.RemainingTime -= (long) (Time.deltaTime * 1000);
    var aux = this.RemainingTime / 1000;

    if(this.RemainingTime <= 0) this.Close(false);
    else {
      // For example, 90061000 ms gives aux = 90061 s, which splits into 1 day, 1 h, 1 m and 1 s
      // and displays as "01:01:01:01".
      var _days = (int) ( aux / ( 60 * 60 * 24 ) );
      var days = _days;
      var diffH = (int) ( aux % ( 60 * 60 * 24 ) );
      var _h = ( diffH / 3600 );
      var h = _h;
      var diffM = diffH % 3600;
      var _m = ( diffM / 60 );
      var m = _m;
      var s = diffM % 60;
      LabelRemainingTime.text = days.ToString("D2") + ":" + h.ToString("D2") + ":" + m.ToString("D2") + ":" + s.ToString("D2");
      return;
    }
  }

  protected virtual void ShowCampaign() {

    var sfso = Campaign.GetSFSObject("a");

    // CHECK WHICH BANNER TO DISPLAY, IF GENERIC, PACKS...
    var spawned = false;
    this.IsGeneric = sfso.GetBool("gr", false);
    var overrideFinish = sfso.GetBool("of", false);

    if(this.IsGeneric) {
      var t = sfso.GetString("tit", string.Empty);
      // Missing values and the literal text "null" both become empty strings.
      var title = (t == null || t.Equals("null")) ? string.Empty : t;

      var _m = sfso.GetString("m", string.Empty);
      var message = (_m == null || _m.Equals("null")) ? string.Empty : _m;

      var image = sfso.ContainsKey("g") ? sfso.GetUtfString("g") : string.Empty;
      // A generic campaign counts as shown only when it has an image under "g". Otherwise spawned
      // stays false and the popup closes with an error.
      if(!string.IsNullOrEmpty(image)) {
        var widget = this.GetChildWidget<CampaignGenericWidget>("WidgetCampaignGeneric");
        if(widget)
          widget.Init(Campaign, title, message, image);

        var packWidgets = this.GetAllChildrenWidget<CampaignPackWidget>(gameObject);
        foreach(var w in packWidgets)
          w.SetActive(false);
        spawned = true;
      }

      // Without the "of" flag, generic campaigns hide the timer title.
      if(!overrideFinish) {
        LabelRemainingTimeTitle.gameObject.SetActive(false);
      }

    } else {
      var packs = Campaign.GetSFSArray("pk");

      if(packs != null) {
        // A pack without a paymentUid is skipped, and pack i fills the widget numbered i + 1.
        var packsToGet = packs.Size() > 2 ? 2 : packs.Size();

        // READ MAXIMUM TWO PACKS
        for(int i = 0; i < packsToGet; i++) {
          var packSfso = packs.GetSFSObject(i);

          var uid = packSfso.GetUtfString("paymentUid");
          if(uid != null) {
            var widget = this.GetChildWidget<CampaignPackWidget>("WidgetCampaignPack" + (i + 1));
            widget.Init(packSfso);

            // SHOW THIS VIEW INSTEAD DEFAULT ONE
            spawned = true;
          }
        }

        // Whenever a packs array is present, the generic widget is hidden.
        this.GetChildWidget<CampaignGenericWidget>("WidgetCampaignGeneric").NullChain(g => {
          g.SetActive(false);
          return g;
        });
      }
    }

    // START DOWNLOAD CAMPAIGN BANNER
    if(spawned) {
      // The coroutine runs on the GameController singleton instead of this popup, whose GameObject
      // was deactivated in Init.
      PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().StartCoroutine(WaitForPopupLoad());

    } else {
      Debug.LogError("(AutoClosingPopup) Couldn't show campaign:" + sfso.GetDump());
      Close(false);
    }
  }

  IEnumerator WaitForPopupLoad() {

    while(Node.PendingDownloads() > 0)
      yield return null;

    while(IsPopupOpen<PopupSystem>() || IsPopupOpen<PopupLoading>() || IsPopupOpen<PopupDailyBonus>())
      yield return null;

    OpenCampaign();
  }

  /// <summary>
  /// The buy button passes true. The close button, the countdown expiry and a failed ShowCampaign
  /// pass false.
  /// </summary>
  public void Close(bool close) {
    var sfso = Campaign.GetSFSObject("a");
    var id = sfso.GetInt("id");

    gameClient.RequestCampaignShowed(close, id);
    base.Close();
  }
}
