/*
 * A toast widget that picks its layout from the runtime type of its data and can be dismissed by a
 * finished touch. Each frame, Update first checks that the scene allows clicks. On a first touch
 * ending inside the toast, it calls ManualClose, which acts only on the toast flagged Last.
 * InitData subscribes the data's dismiss handler, and ManualClose removes it after firing. A
 * dismiss can only happen once a handler has been set.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class WidgetToast : Widget
{
	public delegate void OnManualDismissDelegate(WidgetToast toast);

	public OnManualDismissDelegate OnManualDismiss = null;
	public WidgetToastData Data;
	public bool Last = false;

	private WidgetToastLayout layout;
	private int originalOrderInLayer; //check when reordering the cascade of messages
	private Button button; //Only for FriendToast atm

	protected override void OnAwake()
	{
		base.OnAwake();

        layout = new WidgetToastLayout(this);

		originalOrderInLayer = transform.GetSortingOrder();
	}

    /// <summary>
    /// Children sit one order above the toast; for example, startingFrom 10 puts the toast at 10
    /// and its descendants at 11. The root is set after the recursive pass so it ends at
    /// startingFrom.
    /// </summary>
    public void UpdateSortingOrder(int startingFrom)
    {
        gameObject.SetSortingOrderRecursively(startingFrom + 1);
        gameObject.SetSortingOrder(startingFrom);
    }

    /// <summary>
    /// Restores the order captured on awake, with the same one-above rule for children.
    /// </summary>
    public void ResetSortingOrder()
    {
        gameObject.SetSortingOrderRecursively(originalOrderInLayer + 1);
        gameObject.SetSortingOrder(originalOrderInLayer);
    }

    public void InitData<T>(T data) where T:WidgetToastData
	{
		Data = data;
		// Type checks are exact, so a subclass of these data types matches no branch and gets no
		// layout.
		if(data.GetType() == typeof(AchievementToastData))
		{
            layout.InitAchievementLayout();
		}
		else if(data.GetType() == typeof(MessageToastData))
		{
			layout.InitMessageLayout();
		}
		else if(data.GetType() == typeof(FriendToastData))
		{
			button = GetChildButton("ButtonProfile");
			layout.InitFriendLayout();
		}
		// Each call adds the data's handler again, and ManualClose removes one copy after
		// invoking.
		OnManualDismiss += Data.OnManualDismiss;
	}

	private void ManualClose(Vector2 touchPos)
	{
	    if (!Last) return;
        // A touch ending over the profile button also triggers that button before the toast is
        // dismissed.
        if (button != null && button.ContainsPoint(touchPos))
        {
            button.OnTouched(button);
        }
		OnManualDismiss(this);
		OnManualDismiss -= Data.OnManualDismiss;
	}

    private bool IsClickable()
    {
        if (CurrentScene == null)
        {
            return false;
        }
        var gameScene = CurrentScene as GameScene;
        if (gameScene)
        {
            if (gameScene.ManualAbsentActive || gameScene.IsWaitingForUsers)
            {
                return false;
            }
        }

        if (CurrentScene != null && CurrentScene.IsLoadingPopupOpen)
        {
            return false;
        }

        if (Transition.IsTransitioning)
        {
            return false;
        }

        return true;
    }

    private void Update()
	{
		if (!IsClickable())
		{
			return;
		}

		// Only the first touch is checked, and dismissal waits for its Ended phase, so pressing
		// alone does nothing.
		if (Input.touchCount > 0)
		{
			var touch = Input.GetTouch(0);
			// The screen position is converted with the main camera, and only x and y are kept for
			// the 2D hit test.
			var pos = Camera.main.ScreenToWorldPoint(touch.position);
			var ray = new Vector2(pos.x, pos.y);
			if (ContainsPoint(ray) && touch.phase == TouchPhase.Ended && OnManualDismiss != null)
			{
				ManualClose(ray);
			}
		}
	}
}
