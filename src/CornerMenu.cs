/*
 * Expandable corner button that fans its enabled child option buttons out along a quarter circle
 * over a dimmed screen and folds them back on a second tap, an option tap, a tap outside them, or
 * the back button. Open and Close start bounce animations and count them down in transitionMutex,
 * which blocks touches until every button animation and the dim fade have finished. While open,
 * the menu's draw order is raised, and MinSortingOrder places the dim and the chat roll button
 * beneath it. A badge created in OnAwake shows the summed unread count of child
 * NotificationsButtons only while the menu is closed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TaldaRio;
using TaldaRio.Extensions;

using PriroVio;

public class CornerMenu : Button
{
    /// <summary>
    /// Called with true at the end of Open and with false at the end of Close.
    /// </summary>
    public delegate void OnMenuExpandDelegate(bool expand);
    public OnMenuExpandDelegate OnMenuExpand;
	/// <summary>
	/// Each flag keeps the child button with the matching name; RefreshOptionsButtons hides and
	/// drops every named button whose flag is false.
	/// </summary>
	public bool HasExitGameButton = false;
	public bool HasChatButton = false;
	public bool HasInviteFriendsButton = false;
	public bool HasManualAbsentButton = false;
	public bool HasAutoMarkButton = false;
	public bool HasInboxButton = false;
	public bool HasTutorialButton = false;
    public bool HasBoosterButton = false;
    public bool HasSettingsButton = false;
	public bool HasGetSocialButton = false;
	public bool HasSortingButton = false;
	public bool HasReorderButton = false;
    /// <summary>
    /// Lower bound for the fan radius; a positive ButtonsRadius replaces the computed radius but is
    /// still raised to at least MinRadius.
    /// </summary>
    public float MinRadius = 180f;
    public float ButtonsRadius = 0f;
    /// <summary>
    /// After this many buttons, the next ones go on an outer ring 100 units farther out.
    /// </summary>
    public int MaxButtonsInARow  = 5;
    public NotificationIcon NotifyIcon { get; private set; }
    public Vector3 InitialNotificationPos { get; private set; }

    public int UnreadCount { get; private set; }

    private bool isOpened = false;
    private GameObject dim;
	/// <summary>
	/// Option buttons kept after filtering, in the order Open lays them out.
	/// </summary>
	private List<Button> optionButtons;
	private CommunityNotificationsButton communityNotificationsButton;
    private WidgetContainer widgetContainer;
    // transitionMutex > 0 happens only when we have open or closing transitions
    private int transitionMutex = 0;
    /// <summary>
    /// Holds zero for every button after a refresh and each button's target fan position after
    /// Open.
    /// </summary>
    public Dictionary<Button, Vector2> OptionButtonPositions = new Dictionary<Button, Vector2>();
    /// <summary>
    /// Width of the widest option sprite; it feeds the radius computed in Open.
    /// </summary>
    private float maxButtonSize = 0f;
    public int MinSortingOrder { get; private set; }
    /// <summary>
    /// Stays false until OnStart, so unread updates that arrive earlier are ignored.
    /// </summary>
    private bool readyToProcessNotifications = false;
    public bool IsLeft = true;
    private Transform initialParent;


    /// <summary>
    /// Runs at the start of every Open, so the flags are re-read each time the menu expands.
    /// </summary>
    public void RefreshOptionsButtons()
    {
        maxButtonSize = 0f;
        OptionButtonPositions.Clear();

		communityNotificationsButton = GetChildWidget<CommunityNotificationsButton>("ButtonGetSocial");

		if (communityNotificationsButton!=null)
		{
			communityNotificationsButton.SetActive(false);
		}

        optionButtons = GetAllChildrenWidget<Button>(gameObject);
        // This overwrites the field, so once the push controller disables in-app notifications the
        // inbox stays hidden for every later refresh.
        HasInboxButton = HasInboxButton && PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.PushController.EnableInAppNotifications;
		// Forced off, so a child named ButtonGetSocial is always hidden and removed.
		HasGetSocialButton = false;

        // Walks backwards so that RemoveAt does not shift buttons that have not been checked yet.
        for (int i = optionButtons.Count - 1; i >= 0; i--)
        {
            Button b = optionButtons[i];
            if (((b.name.Equals("ButtonExitGame", StringComparison.OrdinalIgnoreCase) && !this.HasExitGameButton))
                || (b.name.Equals("ButtonChat", StringComparison.OrdinalIgnoreCase) && !this.HasChatButton)
                || (b.name.Equals("ButtonInviteFriends", StringComparison.OrdinalIgnoreCase) && !this.HasInviteFriendsButton)
                || (b.name.Equals("ButtonManualAbsent", StringComparison.OrdinalIgnoreCase) && !this.HasManualAbsentButton)
                || (b.name.Equals("ButtonAutoMark", StringComparison.OrdinalIgnoreCase) && !this.HasAutoMarkButton)
                || (b.name.Equals("ButtonInbox", StringComparison.OrdinalIgnoreCase) && !this.HasInboxButton)
                || (b.name.Equals("ButtonTutorial", StringComparison.OrdinalIgnoreCase) && !this.HasTutorialButton)	
                || (b.name.Equals("ButtonBooster", StringComparison.OrdinalIgnoreCase) && !this.HasBoosterButton)	
                || (b.name.Equals("ButtonSettings", StringComparison.OrdinalIgnoreCase) && !this.HasSettingsButton)	
				|| (b.name.Equals("ButtonGetSocial", StringComparison.OrdinalIgnoreCase) && !this.HasGetSocialButton)
				|| (b.name.Equals("ButtonSorting", StringComparison.OrdinalIgnoreCase) && !this.HasSortingButton)
				|| b.name.Equals("ReorderButton", StringComparison.OrdinalIgnoreCase) && !HasReorderButton
              )
              {
                b.SetActive(false);
                optionButtons.RemoveAt(i);
              }
        }

        // Each kept button starts collapsed at the menu's centre with zero scale; Open animates it
        // outward.
        foreach (Button button in optionButtons)
        {
            button.transform.localPosition = Vector2.zero;

			button.transform.localScale = Vector2.zero;

            OptionButtonPositions.Add(button, button.transform.localPosition);
            maxButtonSize = Mathf.Max(maxButtonSize, button.CurrentSprite.GetBounds().size.x);
        }

        foreach (Button button in optionButtons)
        {
			// Unsubscribing first keeps one handler per button even though this runs on every
			// Open.
			button.OnTouched -= OnOptionButtonTouched;
			button.OnTouched += OnOptionButtonTouched;

		}
    }


    /// <summary>
    /// Tapping any option folds the menu; the option's own action is left to that button.
    /// </summary>
    void OnOptionButtonTouched(Button button)
    {
        Close();
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        // Kept so that ResetParent can move the menu back after it has been reparented.
        initialParent = transform.parent;

        // Removing before adding prevents a second subscription if the scene event already holds
        // this handler.
        CurrentScene.OnNoticicationsUpdated -= UpdateUnreadCount;
        CurrentScene.OnNoticicationsUpdated += UpdateUnreadCount;

        List<CornerMenuButton> childrenButton = GetAllChildrenWidget<CornerMenuButton>(gameObject);

        foreach (CornerMenuButton button in childrenButton)
        {
            button.InitForMenu(this);
        }

        if (CurrentScene.NotifyIconTemplate != null)
        {
            Transform virtualPos = GetChildTransform("SpriteUnreadVirtualPosition");

            GameObject notifyIconObj = (GameObject)Instantiate(CurrentScene.NotifyIconTemplate);
            notifyIconObj.transform.parent = transform;
            // Multiplies by the menu's scale, since the icon becomes the menu's child after
            // instantiation.
            notifyIconObj.transform.localScale = new Vector3(
                notifyIconObj.transform.localScale.x * this.transform.localScale.x,
                notifyIconObj.transform.localScale.y * this.transform.localScale.y,
                notifyIconObj.transform.localScale.z * this.transform.localScale.z);
            this.InitialNotificationPos = virtualPos.localPosition;
            notifyIconObj.transform.localPosition = InitialNotificationPos;
            notifyIconObj.SetSortingLayerRecursively(this.GetSortingLayer());
            // Adds to the icon's existing orders so it draws 20 above the menu.
            notifyIconObj.IncSortingOrderRecursively(this.GetSortingOrder() + 20);
            this.NotifyIcon = notifyIconObj.GetComponent<NotificationIcon>();
        }
    }

    protected override void OnStart()
    {

        OnTouched = delegate(Button _)
        {
            // Taps are ignored while any open or close animation is still running.
            if (transitionMutex > 0)
            {
                return;
            }
            transitionMutex = 0;
            if (isOpened)
            {
                Close();
            }
            else
            {
                Open();
            }
        };

        // Disabled here; it is enabled only after the opening animations finish and disabled again
        // when Close starts.
        widgetContainer = this.GetOrAddComponent<CornerMenuMagicEnglish>();
        widgetContainer.enabled = false;
        readyToProcessNotifications = true;

        // readyToProcessNotifications must be set first, otherwise this call would not refresh the
        // badge.
        this.UpdateUnreadCount(0);

        CurrentScene.UpdateNotifications();
    }

    public void ResetParent()
    {
        if (initialParent != null && transform.parent != initialParent)
        {
            this.transform.parent = initialParent;
        }
    }

    public void UpdateMinSortingOrder()
    {
        // Four below the lowest child, leaving room under the menu for the dim and the chat roll
        // button.
        MinSortingOrder = gameObject.GetLowestSortingOrderInChildren() - 4;
    }

    /// <summary>
    /// Reports no hit during transitions, so neither the menu nor its options react while they are
    /// animating.
    /// </summary>
    public override bool ContainsPoint(Vector2 point)
    {
        // A little bit hacky, but this way we do not have to add another method to Widget class
        if (transitionMutex != 0)
        {
            return false;
        } // We're in a transition, do not send notifications yet
        if (this.isOpened)
        {
            bool result = base.ContainsPoint(point);
            // When open, a point outside the menu button is still taken as a hit unless an option
            // button contains it, so a tap on the dimmed area reaches OnTouched and closes the
            // menu.
            if (!result)
            {
                // Simulating the event only no those beyond the menu button
                foreach (Button b in optionButtons)
                {
                    if (b.ContainsPoint(point))
                    {
                        return false;
                    }
                }
                return true;

            }
            return result;


        }
        else
        {
            return base.ContainsPoint(point);
        }
    }

    /// <summary>
    /// The stored count is the argument, but the badge is recomputed from the children in
    /// UpdateNotificationIcon.
    /// </summary>
    public void UpdateUnreadCount(int newNotifications)
    {
        if (this.NotifyIcon != null)
        {
            if (readyToProcessNotifications)
            {
                if (newNotifications != UnreadCount)
                {
                    UnreadCount = newNotifications;
                }
                this.UpdateNotificationIcon();
            }
        }
    }

    private void UpdateNotificationIcon()
    {
        if (NotifyIcon != null)
        {
            List<NotificationsButton> children = this.GetAllChildrenWidget<NotificationsButton>(this.gameObject);
            int unread = 0;
            foreach (NotificationsButton button in children)
            {
                unread += button.GetUnreadCount();
            }
            // Hidden whenever the menu is open or nothing is unread.
            NotifyIcon.SetActive(unread > 0 && !isOpened);
            NotifyIcon.SetCount(unread);

        }
    }
    private void Open()
    {
        // Runs while isOpened is still false, so the draw order is raised; Close runs it while
        // isOpened is true, which lowers it back.
        SortDrawOrder();
        RefreshOptionsButtons();

        if (CurrentScene.ChatWidget != null)
        {
            CurrentScene.ChatWidget.SetRollButtonSortingOrder(MinSortingOrder - 1);
        }

        // One count for each button animation plus one for the dim fade-in; each finished
        // animation decrements it.
        transitionMutex = optionButtons.Count + 1;

        AddDim();
        this.RunAction(new NodeActionScaleTo(0.6f, 1.025f, 1.025f) { Interpolator = new TaldaRio.Interpolator.BounceOut() });

        // Example with ButtonsRadius 0, a menu sprite 100 wide, maxButtonSize 80, four options and
        // MaxButtonsInARow 5: max(100 + 40, 2·5·80/π ≈ 254.6) ≈ 254.6, which exceeds MinRadius
        // 180.
        float radius = Mathf.Max(MinRadius, (ButtonsRadius > 0) ? ButtonsRadius : Mathf.Max(this.CurrentSprite.GetBounds().size.x + maxButtonSize * 0.5f, ((2 * Mathf.Min(optionButtons.Count + 1, MaxButtonsInARow + 1) * maxButtonSize) / Mathf.PI)));

		float x = 0;
		int counter = 0;
		int maxElementsPerColum = MaxButtonsInARow;
		for (int i = 0; i < optionButtons.Count; i++)
        {
			Button button = optionButtons[i];
			
			// Starts a new ring 100 units farther out, with one more angular slot than the
			// previous ring.
			if (counter>=MaxButtonsInARow)
			{
				counter = 0;
				x +=100;
				maxElementsPerColum++;
			}
			// With four options the step is 90/min(5, 6) = 18°, placing them at 18°, 36°, 54° and
			// 72° from the horizontal toward straight up; IsLeft mirrors the fan toward the
			// opposite horizontal side.
			Vector2 finalPosition = (radius+x) * (Quaternion.Euler(0, 0, ((IsLeft ? 90f : -90f) / Mathf.Min(optionButtons.Count + 1,maxElementsPerColum+1)) * (counter + 1)) * (IsLeft ? Vector3.right : - Vector3.right));
            this.OptionButtonPositions[button] = finalPosition;
            button.RunAction(new NodeActionParallel(
				new NodeActionMoveTo(0.6f, finalPosition) { Interpolator = new TaldaRio.Interpolator.BounceOut() },
				new NodeActionScaleTo(0.6f, 1f, 1f) { Interpolator = new TaldaRio.Interpolator.BounceOut() }
			).OnFinish(delegate(NodeAction a)
			{
				transitionMutex--;
				// The back-button container becomes active only when the last of these animations
				// finishes.
				this.widgetContainer.enabled = (transitionMutex == 0);
			}));
			CornerMenuButton cornerButton = button as CornerMenuButton;
			if (cornerButton!=null)
			{
				cornerButton.OnCornerMenuExpand(true);
			}

			counter++;
        }

        isOpened = true;

        Node.openWidgetContainers.Add(widgetContainer);
        UpdateNotificationIcon();

        if (OnMenuExpand != null)
        {
            OnMenuExpand(true);
        }
    }

    private void Close()
    {
        SortDrawOrder();
        // One count for each collapsing button plus one for the dim fade-out; the container
        // remains disabled after they finish.
        transitionMutex = optionButtons.Count + 1;
        this.widgetContainer.enabled = false;
        RemoveDim();

        this.RunAction(new NodeActionScaleTo(0.6f, 1f, 1f) { Interpolator = new TaldaRio.Interpolator.BounceOut() });
        for (int i = 0; i < optionButtons.Count; i++)
        {
            Button button = optionButtons[i];
            button
            .RunAction(new NodeActionParallel(
            new NodeActionMoveTo(0.6f, Vector2.zero) { Interpolator = new TaldaRio.Interpolator.BounceOut() },
            new NodeActionScaleTo(0.6f, 0f, 0f) { Interpolator = new TaldaRio.Interpolator.BounceOut() }
            ).OnFinish(delegate(NodeAction a)
        {
            transitionMutex--;
            // Runs once for each button as it finishes collapsing.
            if (CurrentScene.ChatWidget != null)
                CurrentScene.ChatWidget.ResetRollButtonSortingOrder();

        }));
			
			CornerMenuButton cornerButton = button as CornerMenuButton;
			if (cornerButton!=null)
			{
				cornerButton.OnCornerMenuExpand(false);
			}
        }

        isOpened = false;

        Node.openWidgetContainers.Remove(widgetContainer);
        UpdateNotificationIcon();

        if (OnMenuExpand != null)
        {
            OnMenuExpand(false);
        }
    }

    private void AddDim()
    {
        // A single dark-grey pixel at 60% alpha that is stretched to the size of the screen.
        Color c = new Color((10 * 1.0f) / 255, (10 * 1.0f) / 255, (10 * 1.0f) / 255, 0.6f);

        Texture2D tex = new Texture2D(1, 1);
        tex.SetPixel(0, 0, c);
        tex.Apply();

        this.dim = new GameObject();
        dim.name = "DIM";

        SpriteRenderer spriteRenderer = dim.AddComponent<SpriteRenderer>();
        Rect rect = new Rect(0, 0, (float)tex.width, (float)tex.height);
        // At one pixel per unit, the scale below sizes the sprite directly in world units.
        Sprite mask = Sprite.Create(tex, rect, new Vector2(.5f, .5f), 1f);

        spriteRenderer.sortingLayerName = this.gameObject.GetComponent<Renderer>().sortingLayerName;
        spriteRenderer.sortingOrder = MinSortingOrder;
        spriteRenderer.material.mainTexture = tex;
        spriteRenderer.sprite = mask;
        Color color = spriteRenderer.color;
        // Starts fully transparent; the fade-in below brings it up.
        color.a = 0;
        spriteRenderer.color = color;

        Vector3 pos = new Vector3();
        pos.x = pos.y = 0;
        pos.z = -1f;
        dim.transform.position = pos;
        // Requires a scene object named GameCamera that carries a tk2dCamera.
        tk2dCamera cameraControler = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
        dim.transform.localScale = new Vector3(
            cameraControler.ScreenExtents.width,
            cameraControler.ScreenExtents.height,
            1);


        Node dimNode = dim.AddComponent<Node>();
        dimNode.RunAction(new NodeActionFadeIn(0.4f).OnFinish(delegate(NodeAction a)
        {
            transitionMutex--;
            // This fade-in is one of the counts set in Open.
            widgetContainer.enabled = (transitionMutex == 0);
        }));
    }

    private void RemoveDim()
    {
        Component auxDim = this.GetComponent("DIM");
        Node dimNode = (Node)dim.GetComponent<Node>();
        dimNode.RunAction(new NodeActionFadeOut(0.4f).OnFinish(delegate(NodeAction a)
       {
           // The dim object is destroyed only after it has faded out; that fade is one of the
           // counts set in Close.
           Destroy(dim);
           Destroy(auxDim);
           transitionMutex--;
       }));
    }

    private void SortDrawOrder()
    {
        // Shifts the whole menu hierarchy by the scene's chat base layer, upward when opening and
        // downward when closing.
        gameObject.IncSortingOrderRecursively(isOpened ? -CurrentScene.ChatBaseSortlingLayer : CurrentScene.ChatBaseSortlingLayer);
        UpdateMinSortingOrder();
    }

    public class CornerMenuMagicEnglish : WidgetContainer
    {

        public override bool OnBackButtonPressed()
        {
            // Folds the menu and reports the back press as handled.
            GetComponent<CornerMenu>().Close();
            return true;
        }

    }
}
