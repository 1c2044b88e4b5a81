/*
 * Shows the player's achievements as a scrolling list of bars that are built one per frame while a
 * loading spinner runs. InitAchievementList queues the categories and sets IsLoading. Each
 * OnUpdate then spawns one subcategory bar from the queue and chains it under the previous bar.
 * Once the queue is empty, LateUpdate calls OnAchievementsSpawned, which sets the scroll limits
 * and moves the list into view. Bars report achievement selections through AchievementListener,
 * which animates one of two shared detail bubbles beside the touched button and shrinks the other.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;

/// <summary>
/// Popup for achievement list menu
/// </summary>
public class PopupAchievements : Popup {

  /// <summary>
  /// Set by InitAchievementList and cleared by OnAchievementsSpawned. It gates both the spawning in
  /// OnUpdate and the finish check in LateUpdate.
  /// </summary>
  public bool IsLoading { get; private set; }
  public const int SPAWN_RATE = 1;

  public GameObject WidgetAchievementBar;

  ScrollZone scrollZone;
  GameObject scrollHolder;
  tk2dTextMesh labelInformation;
  [NonSerialized]
  Bubble bubbleLeft;
  [NonSerialized]
  Bubble bubbleRight;
  Spinner spriteLoadingSprinner;

  /// <summary>
  /// Localized name of the category of the most recently spawned bar. A new bar gets a category
  /// header only when its category differs from this one, compared case-insensitively.
  /// </summary>
  public string lastCategoryName = null;


  /// <summary>
  /// Bars in spawn order. The last one is the anchor for the next bar, and the first one supplies
  /// the bar height for the scroll limits.
  /// </summary>
  readonly List<GameObject> achievementsBars = new List<GameObject>();
  /// <summary>
  /// Categories still to spawn, stored in reverse so the next one sits at the end. Each entry's
  /// subcategory dictionary is emptied as its bars are made.
  /// </summary>
  List<KeyValuePair<AchievementList.Category, IDictionary<AchievementList.Subcategory, AchievementExt[]>>>
    pendingAchievements = new List<KeyValuePair<AchievementList.Category, IDictionary<AchievementList.Subcategory, AchievementExt[]>>>();

  protected override void OnAwake() {

    base.OnAwake();

    var _bubbleLeft = transform.FindChild("BubbleLeft");
    bubbleLeft = _bubbleLeft.GetOrAddComponent<Bubble>();

    var _bubbleRight = transform.FindChild("BubbleRight");
    bubbleRight = _bubbleRight.GetOrAddComponent<Bubble>();

    labelInformation = GetChildLabel("LabelInformation");
    labelInformation.SetActive(false);

    spriteLoadingSprinner = GetChildWidget<Spinner>("SpriteLoadingSprinner");

    GetChildButton("ButtonClose").Map(button => {
      button.OnTouched = _ => {
        Close();
      };
    });

    scrollZone = GetChildWidget<ScrollZone>("ScrollZone");
    // The limits start at zero, so the list cannot scroll until OnAchievementsSpawned sets the
    // real Y limits.
    scrollZone.OnScrolled += OnScrollAchievementList;
    scrollZone.ScrollMovementMinimum = 400f;
    scrollZone.ShouldLimitScroll = true;
    scrollZone.ScrollLimitsX = Vector3.zero;
    scrollZone.ScrollLimitsY = Vector3.zero;
    scrollHolder = GetChildGameObject("ScrollHolder");
  }

  void OnScrollAchievementList(ScrollZone scroll) {

    // Only the holder's y follows the scroll, which leaves x free for InitAchievementList to park
    // the holder offscreen and for OnAchievementsSpawned to bring it back.
    if(scrollHolder) {
      var pos = scrollHolder.transform.localPosition;
      pos.y = scroll.ScrollPosition.y;
      scrollHolder.transform.localPosition = pos;
    }
  }

  public override void IntroTween() {

    // The popup starts 1000 units below the origin, and the scroll zone is pushed 40 units along
    // z. The popup then moves to the origin over one second with an elastic overshoot.
    transform.position = new Vector3(0, -1000, 0);

    var zrollZonePos = scrollZone.gameObject.transform.position;
    var newZrollZonePos = new Vector3(zrollZonePos.x, zrollZonePos.y, zrollZonePos.z + 40);
    scrollZone.gameObject.transform.position = newZrollZonePos;

    var action = new NodeActionMoveTo(1f, Vector2.zero, false, new Interpolator.ElasticOut(0.6f) );
    RunAction(action);

  }

  public override void OutroTween() {

    // Bars are destroyed from last to first and removed from the list before the shrink animation
    // starts.
    for (int i = achievementsBars.Count - 1; i >= 0; i--) {
      var go = achievementsBars[i];
      achievementsBars.RemoveAt(i);
      Destroy(go);
    }

    var scale = new NodeActionScaleTo(0.3f, 0) { Interpolator = new Interpolator.ElasticIn(1f) };

    var onPreDestroy = new NodeActionInvoke( () => { OnPreDestroy.Map( act => act(this) ); } );

    var destroy = new NodeActionInvoke(() => { Destroy(gameObject); });

    var sequence = new NodeActionSequence(scale, onPreDestroy, destroy);

    // If the sequence cannot run, the OnPreDestroy listeners and the destruction happen at once,
    // so the popup is still torn down.
    if(!RunAction(sequence)) {
      OnPreDestroy.Map(act => act(this));
      Destroy(gameObject);
    }
  }

  protected override void OnUpdate() {

    base.OnUpdate();

    // Nothing spawns on frames where CheckInputs fails.
    if(!CheckInputs()) return;

    if(IsLoading && pendingAchievements.Count > 0) {

      // Reading from the end of the reversed queue handles categories in their original order.
      var last = pendingAchievements.Count - 1;
      var pending = pendingAchievements[last];

      // A category with no subcategories left is dropped from the queue on a later frame, so each
      // category takes one extra frame after its last bar.
      if(pending.Value.Count > 0) {

        var limit = 0;
        var remove = new List<KeyValuePair<AchievementList.Subcategory, AchievementExt[]>>();

        // The limit caps spawning at one subcategory per frame. Spawned entries are collected in
        // remove and deleted after the loop, because a dictionary cannot be changed while it is
        // being enumerated.
        foreach(var subcategory in pending.Value)
          if(limit < 1) {

            limit++;

            remove.Add(subcategory);

            // The first bar is parented to the scroll holder. Each later bar goes at zero offset
            // under the previous bar's VirtualPositionNext child, so every bar is positioned
            // relative to the one before it.
            var goWidget = achievementsBars.Count == 0 ?
              InstantiateObject(WidgetAchievementBar, scrollHolder.transform, Vector3.zero) :
              InstantiateObject(WidgetAchievementBar, achievementsBars[achievementsBars.Count - 1].transform.FindChild("VirtualPositionNext").transform, Vector3.zero);
            goWidget.name = "WidgetAchievementBar" + achievementsBars.Count;

            var widget = goWidget.GetComponent<WidgetAchievementsBar>() as WidgetAchievementsBar;

            // SET THE CATEGORY LABEL IF NEED
            if(String.IsNullOrEmpty(lastCategoryName) || !lastCategoryName.Equals(pending.Key.LocalizedName, StringComparison.CurrentCultureIgnoreCase)) {
              lastCategoryName = pending.Key.LocalizedName;
              widget.SetLabelCategoryText(pending.Key.LocalizedName);

              // A header pushes the bar down by 1.3 times the label height, so a 20-unit label
              // moves the bar 26 units. Later bars hang off this bar and shift with it.
              var labelSize = widget.LabelCategory.GetBounds().size.y * 1.3f;
              var localPos = goWidget.transform.localPosition;

              goWidget.transform.localPosition = new Vector3(localPos.x, localPos.y - labelSize, localPos.z);
            }

            widget.ButtonListener = AchievementListener;
            widget.SetAchievements(subcategory.Value);

            achievementsBars.Add(goWidget);

          } else break;


        foreach(var rm in remove)
          pending.Value.Remove(rm);


      } else pendingAchievements.RemoveAt(last);
    }
  }

  public override void LateUpdate() {

    base.LateUpdate();

    // This runs after OnUpdate in the same frame. If InitAchievementList queued no categories,
    // loading finishes on the first frame and shows the no-messages text.
    if(IsLoading && pendingAchievements.Count == 0) {
      OnAchievementsSpawned();
    }
  }

  public void InitAchievementList(AchievementList achievementList) {

    GetLabel("LabelTotalAchievements/LabelAchievements").text = achievementList.Achieved + " / " + achievementList.Total;

    IsLoading = true;
    // The holder is parked two screen widths to the left while the bars are built, and
    // OnAchievementsSpawned returns it to x = 0.
    scrollHolder.transform.localPosition = new Vector3(-CurrentScene.MainCamera.ScreenExtents.size.x * 2, scrollHolder.transform.localPosition.y, scrollHolder.transform.localPosition.z);
    labelInformation.text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupInbox.Loading");
    labelInformation.SetActive(true);
    spriteLoadingSprinner.SetActive(true);
    spriteLoadingSprinner.Play();

    pendingAchievements.AddRange(achievementList.Categories);
    // Reversing puts the first category at the end of the list, where OnUpdate reads.
    pendingAchievements.Reverse();
  }

  void OnAchievementsSpawned() {

    // The information label stays visible only when no bar was spawned.
    labelInformation.SetActive(achievementsBars.Count == 0);
    spriteLoadingSprinner.SetActive(false);
    spriteLoadingSprinner.Stop();

    if(achievementsBars.Count == 0) {
      labelInformation.text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupInbox.NoMessages");
    }

    if(achievementsBars.Count > 0) {
      var barBounds = achievementsBars[0].GetBounds();
      var height = barBounds.size.y;
      // For example, with a bar height of 100, a holder bounds height of 1000 and a lossy scale of
      // 1, the Y limits become 81.25 and (1000 - 150) / 1 = 850.
      scrollZone.ScrollLimitsY.x = height * 0.8125f;
      scrollZone.ScrollLimitsY.y = ( scrollHolder.GetMaxBounds().size.y - ( height + height / 2 ) ) / scrollHolder.transform.lossyScale.y;
    }

    scrollHolder.transform.localPosition = new Vector3(0, scrollHolder.transform.localPosition.y, scrollHolder.transform.localPosition.z);

    IsLoading = false;
  }

  void AchievementListener(Button b, AchievementExt achievement, bool last) {

    // When last is true the right bubble is used, otherwise the left one. The other bubble is
    // shrunk away.
    var bubbleThis = last ? bubbleRight : bubbleLeft;
    var bubbleOther = last ? bubbleLeft : bubbleRight;

    var nodeThis = bubbleThis.GetOrAddComponent<Node>();
    var nodeOther = bubbleOther.GetOrAddComponent<Node>();

    if(!bubbleThis.IsActive()) { bubbleThis.SetActive(true); }

    var scaleDown = new NodeActionScaleTo(0.2f, 0) { Interpolator = new Interpolator.ElasticIn(1) };

    var changeAchievement = new NodeActionInvoke(() => {
      bubbleThis.ResetCoinsLabel();
      bubbleThis.transform.parent = b.transform;

      var summonPos = bubbleThis.GetComponent<tk2dSlicedSprite>().GetBounds();
      // The bubble sits beside the button at 0.4331 of its own width. A 200-wide bubble gets x =
      // 86.62 when last, and -86.62 otherwise.
      var dir = !last ? -1 : 1;
      var x = summonPos.size.x * 0.4331f * dir;
      bubbleThis.transform.localPosition = new Vector3(x, 0, 0);

      bubbleThis.ResetCoinsLabel();

      bubbleThis.LabelName.text = achievement.Title;
      bubbleThis.LabelDescription.text = achievement.Description;
      bubbleThis.LabelPoints.text = achievement.Points + string.Empty;
      // Only coin benefits are shown. If there are several, the value of the last one is the one
      // that stays.
      for(int i = 0; i < achievement.benefits.Length; i++) {
        if(achievement.benefits[i].IsCoins())
          bubbleThis.SetLabelCoinsText(achievement.benefits[i].GetValue() + string.Empty);
      }

    });

    var scaleUp = new NodeActionScaleTo(0.4f, 1) { Interpolator = new Interpolator.ElasticOut() };

    var delay = new NodeActionDelay(5);

    var scaleDownOut = new NodeActionScaleTo(0.4f, 0) { Interpolator = new Interpolator.ElasticIn() };

    // The sequence shrinks the bubble over 0.2 s, swaps the content while it is at zero scale,
    // grows it over 0.4 s, holds it for 5 s, then shrinks it over 0.4 s. Stopping the actions
    // first restarts the sequence on repeated touches.
    var loopOpenPopup = new NodeActionSequence(scaleDown, changeAchievement, scaleUp, delay, scaleDownOut);

    var scaleDownIn = new NodeActionScaleTo(0.4f, 0) { Interpolator = new Interpolator.ElasticOut() };

    nodeThis.StopAllActions();
    nodeThis.RunAction(loopOpenPopup);

    bubbleOther.StopAllActions();
    nodeOther.RunAction(scaleDownIn);
  }

  /// <summary>
  /// Detail panel for one achievement. The coin icon and its background stay hidden until
  /// SetLabelCoinsText shows them. ResetCoinsLabel hides them again before each new achievement is
  /// filled in.
  /// </summary>
  class Bubble : Node {

    public tk2dTextMesh LabelName;
    public tk2dTextMesh LabelDescription;
    public tk2dTextMesh LabelPoints;

    tk2dTextMesh labelCoins;
    GameObject spriteCoins;
    GameObject spriteLabelCoinsBg;

    protected override void OnAwake() {
      base.OnAwake();

      LabelName = GetChildLabel("LabelName");
      LabelDescription = GetChildLabel("LabelDescription");
      LabelPoints = GetChildLabel("LabelPoints");

      labelCoins = GetChildLabel("LabelCoins");
      spriteCoins = transform.FindChild("BubbleSpriteCoins").gameObject;
      spriteLabelCoinsBg = transform.FindChild("SpriteCoinsLabelBg").gameObject;
      spriteCoins.SetActive(false);
      spriteLabelCoinsBg.SetActive(false);
    }

    public void ResetCoinsLabel() {
      spriteCoins.SetActive(false);
      spriteLabelCoinsBg.SetActive(false);
    }

    public void SetLabelCoinsText(string coins) {
      spriteCoins.SetActive(true);
      spriteLabelCoinsBg.SetActive(true);
      labelCoins.text = coins + string.Empty;
    }
  }
}
