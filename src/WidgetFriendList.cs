/*
 * A friend list panel that slides in from the left over a full-screen dimming sprite. Init keeps
 * it across scene loads, sets up the scroll zone, builds the dim and hides the panel instantly.
 * ShowWidget and HideWidget slide the panel and fade the dim together. While isActing is set,
 * LateUpdate ignores touches and child widgets get no input. A touch that begins and ends outside
 * the panel's bounds hides it. UpdateFriends reuses one bar per friend by index, chains new ones,
 * destroys extras and recomputes the vertical scroll limits that OnScrolled applies to the holder.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

public class WidgetFriendList : WidgetContainer
{
    //----------------------------------------------------------------------------------------------
    public WidgetFriendBar FriendWidget;

    List<GameObject> friendBars;
    bool isActing;
    bool isOutside;

    GameObject Dim;
    GameObject scrollHolder;
    ScrollZone scrollZone;
    float barHeight;

    //----------------------------------------------------------------------------------------------
    public void Init()
    {
        // The object survives scene loads, so Init should run only once per instance.
        MonoBehaviour.DontDestroyOnLoad(gameObject);

        friendBars = new List<GameObject>(5);
        scrollZone = this.GetChildWidget<ScrollZone>("ScrollZone");
        scrollHolder = GetChildGameObject("ScrollHolder");
        InitScrollSettings();
        AddDim();
        // Must come after AddDim, because hiding fades or resets the dim object.
        HideWidget(true);
    }
    //----------------------------------------------------------------------------------------------
    public void LateUpdate()
    {
        // Nothing is handled when the inherited CheckInputs check fails.
        if (!CheckInputs())
            return;

        // Touches during a slide are ignored so a hide cannot start mid-animation.
        if (isActing)
            return;
        CheckForTouch();
    }
    //----------------------------------------------------------------------------------------------
    void CheckForMouse()
    {
        // Same press-outside then release-outside rule as CheckForTouch, using mouse button 0.
        if (Input.GetMouseButtonDown(0))
        {
            Vector2 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            if (CheckOutside(pos))
                isOutside = true;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            Vector2 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            if (CheckOutside(pos))
            {
                if (isOutside)
                    HideWidget();
            }
            else
                isOutside = false;
        }
    }
    //----------------------------------------------------------------------------------------------
    void CheckForTouch()
    {

        // Only the first touch is considered.
        if (Input.touchCount < 1)
            return;

        Touch touch  = Input.GetTouch(0);
        switch (touch.phase)
        {

            // isOutside is set when a touch begins outside and is cleared only when a touch ends
            // inside.
            case TouchPhase.Began:
                {
                    Vector2 pos = Camera.main.ScreenToWorldPoint(touch.position);
                    if (CheckOutside(pos))
                        isOutside = true;
                }
                break;

            case TouchPhase.Ended:
                { 
                    Vector2 pos = Camera.main.ScreenToWorldPoint(touch.position);
                    if (CheckOutside(pos))
                    {
                        // Hides only if the touch also began outside, so a drag from inside to
                        // outside does not close the panel.
                        if (isOutside)
                            HideWidget();
                    }
                    else
                        isOutside = false;
                }
                break;

        }
    }
    //----------------------------------------------------------------------------------------------
    bool CheckOutside(Vector2 pos)
    {
        // The panel's extent is taken from GetMaxBounds with the "DimFade" argument; a point not
        // inside it in 2D counts as outside.
        Bounds b = ComponentExt.GetMaxBounds(this, "DimFade");
        return !b.Contains2D(pos);
    }
    //----------------------------------------------------------------------------------------------
    protected override Widget[] GetInputWidgetList()
    {
        // Returning null while animating withholds input from the panel's child widgets.
        return isActing ? null : base.GetInputWidgetList();
    }
    //----------------------------------------------------------------------------------------------
    void AddDim()
    {

        // A single pixel of near-black at 0.6 alpha, stretched below to cover the screen.
        var tCol = new Color(10f / 255f, 10f / 255f, 10f / 255f, 0.6f); // Dark
        var tTex = new Texture2D(1, 1);
        tTex.SetPixel(0, 0, tCol);
        tTex.Apply();

        Dim = new GameObject("DimFade");
        // The dim is a sibling of the panel, not a child, so it does not move when the panel
        // slides.
        Dim.transform.parent = gameObject.transform.parent;
        var tSpriteRenderer = Dim.AddComponent<SpriteRenderer>();
        var tRect = new Rect(0, 0, tTex.width, tTex.height);
        // With 1 pixel per unit the sprite is one world unit square, which makes the localScale
        // below equal to the covered size.
        var tSprite = Sprite.Create(tTex, tRect, new Vector2(0.5f, 0.5f), 1.0f);
        tSpriteRenderer.sortingLayerName = gameObject.GetComponent<Renderer>().sortingLayerName;
        // One below the panel's order so the dim draws behind it on the same sorting layer.
        tSpriteRenderer.sortingOrder = defaultZ - 1;
        tSpriteRenderer.material.mainTexture = tTex;
        tSpriteRenderer.sprite = tSprite;
        var tColor = tSpriteRenderer.color;
        // Starts fully transparent; ShowWidget fades it in.
        tColor.a = 0;
        tSpriteRenderer.color = tColor;

        // Requires a scene object named "GameCamera" with a tk2dCamera.
        tk2dCamera camera = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
        Dim.transform.position = new Vector3(0, 0, -1.0f);
        Dim.transform.localScale = new Vector3(camera.ScreenExtents.width, camera.ScreenExtents.height, 1);

    }
    //----------------------------------------------------------------------------------------------
    public void ShowWidget()
    {
        StopAllActions();
        isActing = true;

        tk2dCamera camera = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
        // Off-screen is a full screen width plus the panel's width to the left. On-screen puts the
        // panel's left edge at the screen's left edge when the camera is centered; for example,
        // width 20 and panel 6 give -10 + 3 = -7.
        float offscreen_pos = -(camera.ScreenExtents.width + renderer.bounds.size.x);
        float onscreen_pos = -((camera.ScreenExtents.width / 2) - renderer.bounds.size.x / 2);
        float widget_z = renderer.bounds.size.z;

        transform.position = new Vector3(offscreen_pos, 0, widget_z);
        // The slide and the dim fade both last 0.66 s and run in parallel, so they finish
        // together.
        NodeActionMoveTo move = new NodeActionMoveTo(0.66f, new Vector3(onscreen_pos, 0f, widget_z), false, new TaldaRio.Interpolator.Fade());

        NodeActionInvoke invoke = new NodeActionInvoke(() => {
            // The Node component is added to the dim on first use so it can run fade actions.
            Node n = Dim.GetOrAddComponent<Node>();
            NodeActionFadeIn fadeIn = new NodeActionFadeIn(0.66f);
            n.RunAction(fadeIn);
        });
        
        NodeActionParallel moveAddDim = new NodeActionParallel(move, invoke);

        moveAddDim.OnFinish(_ =>
        {
            // Input comes back only once the slide finishes; isActing stays true until then.
            EnableInput(true);
            isActing = false;
        });

        RunAction(moveAddDim);

    }
    //----------------------------------------------------------------------------------------------
    public void HideWidget(bool force = false)
    {
        StopAllActions();
        isActing = true;

        // The off-screen x here is based on half the screen width in pixels plus the panel's
        // width.
        int width = Screen.width / 2;
        float offscreen_pos = -(width + renderer.bounds.size.x);
        float widget_z = renderer.bounds.size.z;

        if (!force)
        {
            NodeActionMoveTo move = new NodeActionMoveTo(0.66f, new Vector3(offscreen_pos, 0f), false, new TaldaRio.Interpolator.Fade());

            NodeActionInvoke invoke = new NodeActionInvoke(() => {
                Node n = Dim.GetOrAddComponent<Node>();
                NodeActionFadeOut fadeOut = new NodeActionFadeOut(0.66f);
                n.RunAction(fadeOut);
            });

            NodeActionParallel moveRemoveDim = new NodeActionParallel(move, invoke);

            moveRemoveDim.OnFinish(_ =>
            {
                EnableInput(false);
                isActing = false;
            });

            RunAction(moveRemoveDim);
        }
        else
        {
            // The forced path snaps everything at once with no actions, as Init needs before the
            // panel is first shown.
            var n = Dim.GetOrAddComponent<Node>();

            transform.position = new Vector3(offscreen_pos, 0, widget_z);
            n.SetOpacity(0);
            EnableInput(false);
            isActing = false;
        }
    }
    //----------------------------------------------------------------------------------------------
    public void UpdateFriends(List<FriendExtract> friendList)
    {
        // Bars are reused by index.
        for (int i = 0; i < friendList.Count; ++i)
        {
            FriendExtract friend = friendList[i];

            // create a new
            if (i > friendBars.Count - 1)
            {
                // The first bar goes at the holder; each later bar goes at the previous bar's
                // "NextPosition" child, which chains them one after another.
                Transform t = (i == 0 ? scrollHolder.transform : friendBars.Last().GetComponent<WidgetFriendBar>().GetChildTransform("NextPosition"));
                // For example, index 3 gives "WidgetFriendBar03" and index 12 gives
                // "WidgetFriendBar012".
                string name = string.Format("WidgetFriendBar0{0}", i);

                var friendBar = InstantiateFriendBar(t, friend, name);
                friendBars.Add(friendBar);
            }
            else
            {
                GameObject friendBar = friendBars[i];
                // Existing bars are rebound to the friend at the same index.
                friendBar.GetComponent<WidgetFriendBar>().Init(friend);
            }
        }
        // Bars past friendList.Count are removed, so a shorter list leaves no stale bars.
        while (friendBars.Count > friendList.Count)
        {
            // Destroy takes effect later in the frame, but the list entry is removed at once so
            // Count stays in step.
            Destroy(friendBars.Last());
            friendBars.RemoveAt(friendBars.Count - 1);
        }
        // With an empty list, barHeight keeps its previous value.
        if (friendBars.Count > 0)
            barHeight = friendBars[0].GetBounds().size.y;
        UpdateScrollLimits();
    }
    //----------------------------------------------------------------------------------------------
    GameObject InstantiateFriendBar(Transform parent, FriendExtract friend, string barName)
    {
        GameObject temp = InstantiateObject(FriendWidget.gameObject, parent, Vector3.zero);
        temp.GetComponent<WidgetFriendBar>().Init(friend);
        // Setting the parent keeps the world position, so the bar stays where it was created but
        // now moves with scrollHolder.
        temp.transform.parent = scrollHolder.transform;
        temp.transform.localScale = Vector3.one;
        temp.name = barName;

        return temp;
    }
    //----------------------------------------------------------------------------------------------
    //-Scrolling ----------------------------------------------------------------------------------------
    void InitScrollSettings()
    {
        scrollZone.OnScrolled += OnScrolled;
        scrollZone.ShouldLimitScroll = true;
        scrollZone.PropagateTouch = true;
        // Limits start at zero and stay there until UpdateFriends computes them.
        scrollZone.ScrollMovementMinimum = 300f;
        scrollZone.ScrollLimitsX = Vector3.zero;
        scrollZone.ScrollLimitsY = Vector3.zero;
    }
    //----------------------------------------------------------------------------------------------
    Vector2 CalculeScrollLimits()
    {
        Bounds scrollBounds = scrollHolder.GetMaxBounds();
        // x is 2.11 bar heights and y is the holder height minus 3.6 bar heights; for example,
        // bars 10 tall in a holder 100 tall give (21.1, 64).
        return new Vector2(barHeight * 2.11f, scrollBounds.size.y - (barHeight * 3.6f));
    }
    //----------------------------------------------------------------------------------------------
    void UpdateScrollLimits()
    {
        var limits = CalculeScrollLimits();
        scrollZone.ScrollLimitsY.x = limits.x;
        scrollZone.ScrollLimitsY.y = limits.y;
    }

    //----------------------------------------------------------------------------------------------
    void OnScrolled(ScrollZone scroll)
    {
        var e = scrollHolder;
        // A destroyed holder compares false, so scrolling after its destruction does nothing.
        if (e)
        {
            Vector3 p = e.transform.localPosition;
            // Only y follows the scroll; the holder's x and z stay as they were.
            p.y = scroll.ScrollPosition.y;
            e.transform.localPosition = p;
        }
    }
    //----------------------------------------------------------------------------------------------
}
