/*
 * Drives one tab header that owns a TabContent panel and animates that panel in and out for its
 * parent TabWidget. OnAwake records the button's resting position and the camera's screen extents,
 * and hides the content. TabWidget.OnStart then calls Init, which links the button to the widget.
 * Checking a button reports it to the widget through OnTabButtonSelected, and the widget chains
 * HideTabContent on the old tab with ShowTabContent on the new one. Sliding panels start or end
 * past the screen edge by their own size plus half the screen, and each finish callback returns
 * control to the widget.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class TabButton : CheckBox
    {
        public TabContent Content;
        /// <summary>
        /// When true, StartAnimation adds OrderIncrementation to the sorting order on check and
        /// subtracts it on uncheck, so each check followed by an uncheck nets to zero.
        /// </summary>
        public bool changeOrderInLayer;
        public bool moveAnimation = true;
        public int OrderIncrementation = 1;
        /// <summary>
        /// Added to initialPosition while checked; with (0, 10, 0) a selected tab sits 10 units
        /// higher.
        /// </summary>
        public Vector3 SelectedOffset = new Vector3(0, 10, 0);

        private TabWidget tabWidget;
        /// <summary>
        /// Resting local position captured in OnAwake; every button move targets it or it plus
        /// SelectedOffset.
        /// </summary>
        private Vector3 initialPosition;
        /// <summary>
        /// Camera screen extents, read once; half their width or height pushes sliding content
        /// clear of the visible area.
        /// </summary>
        private Rect screenExtens;

        /// <summary>
        /// Set true by StartAnimation; the finish callback of the button's own move action sets it
        /// back to false.
        /// </summary>
        public bool InTransition { get; private set; }

        protected override void OnAwake()
        {
            base.OnAwake();

            initialPosition = gameObject.transform.localPosition;
            // OnAwake needs an object named GameCamera carrying a tk2dCamera to exist in the
            // scene.
            screenExtens = GameObject.Find("GameCamera").GetComponent<tk2dCamera>().ScreenExtents;

            if (Content != null)
            {
                // Content starts inactive; ShowTabContent activates it and OnHideFinished
                // deactivates it again.
                Content.gameObject.SetActive(false);
            }
        }

        public void Init(TabWidget parentTab, bool isSelected)
        {
            tabWidget = parentTab;
            // tabWidget is stored before SetChecked because Check and StartAnimation consult it.
            SetChecked(isSelected, false);
        }

        /// <summary>
        /// If tabWidget or Content is null nothing happens and onAnimationFinished is not invoked.
        /// </summary>
        public void ShowTabContent(System.Action onAnimationFinished, TabWidget.TabAnimationDirection direction)
        {
            if (tabWidget != null && Content != null)
            {
                Content.gameObject.SetActive(true);

                // Bounds are measured after activation; their size sets how far off screen the
                // panel starts.
                var contentSize = Content.GetMaxBounds().size;
                // Fade starts fully transparent; the move types show the panel opaque for the
                // whole slide.
                Content.SetOpacity((tabWidget.AnimationType == TabWidget.TabAnimationType.Fade) ? 0 : 1);

                switch (tabWidget.AnimationType)
                {
                    case TabWidget.TabAnimationType.Fade:
                        Content.gameObject.transform.localPosition = Content.InitialPosition;
                        Content.RunAction(new NodeActionFadeIn(tabWidget.AnimationTime).OnFinish(a => OnShowFinished(onAnimationFinished)));
                        break;

                    case TabWidget.TabAnimationType.MoveHorizontal:
                        // A direction that does not belong to the animation axis, such as Top
                        // under MoveHorizontal, matches no case and runs no action or callback.
                        switch (direction)
                        {
                            case TabWidget.TabAnimationDirection.Left:
                                // Left enters from the right: with content width 300 and screen
                                // width 1024 it starts 300 + 512 = 812 units right of
                                // InitialPosition and slides back.
                                Content.gameObject.transform.localPosition = Content.InitialPosition + new Vector2(contentSize.x + screenExtens.width * 0.5f, 0);
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition).OnFinish(a => OnShowFinished(onAnimationFinished)));
                                break;

                            case TabWidget.TabAnimationDirection.Right:
                                // Right mirrors Left, entering from the left side.
                                Content.gameObject.transform.localPosition = Content.InitialPosition - new Vector2(contentSize.x + screenExtens.width * 0.5f, 0);
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition).OnFinish(a => OnShowFinished(onAnimationFinished)));
                                break;
                        }
                        break;

                    case TabWidget.TabAnimationType.MoveVertical:
                        switch (direction)
                        {
                            case TabWidget.TabAnimationDirection.Top:
                                // Top starts above by content height plus half the screen height
                                // and moves down into place.
                                Content.gameObject.transform.localPosition = Content.InitialPosition + new Vector2(0, contentSize.y + screenExtens.height * 0.5f);
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition).OnFinish(a => OnShowFinished(onAnimationFinished)));
                                break;

                            case TabWidget.TabAnimationDirection.Bottom:
                                // Bottom starts below and moves up into place.
                                Content.gameObject.transform.localPosition = Content.InitialPosition - new Vector2(0, contentSize.y + screenExtens.height * 0.5f);
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition).OnFinish(a => OnShowFinished(onAnimationFinished)));
                                break;
                        }
                        break;

                    default:
                        // With no animation the callback runs at once and the panel shows at
                        // whatever position it already had.
                        OnShowFinished(onAnimationFinished);
                        break;
                }
            }
        }

        private void OnShowFinished(System.Action onAnimationFinished)
        {
            onAnimationFinished();
        }

        /// <summary>
        /// Leaves in the same travel direction that ShowTabContent enters with, so for Left the old
        /// panel moves out leftward while the new one arrives from the right.
        /// </summary>
        public void HideTabContent(System.Action onAnimationFinished, TabWidget.TabAnimationDirection direction)
        {
            if (tabWidget != null && Content != null)
            {
                var contentSize = Content.GetMaxBounds().size;
                // Opacity is forced to 1 so a fade-out always starts from fully visible.
                Content.SetOpacity(1);

                switch (tabWidget.AnimationType)
                {
                    case TabWidget.TabAnimationType.Fade:
                        // Fade snaps the panel back to InitialPosition first so it fades where it
                        // belongs.
                        Content.gameObject.transform.localPosition = Content.InitialPosition;
                        Content.RunAction(new NodeActionFadeOut(tabWidget.AnimationTime).OnFinish(a => OnHideFinished(onAnimationFinished)));
                        break;

                    case TabWidget.TabAnimationType.MoveHorizontal:
                        switch (direction)
                        {
                            case TabWidget.TabAnimationDirection.Left:
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition - new Vector2(contentSize.x + screenExtens.width * 0.5f, 0)).OnFinish(a => OnHideFinished(onAnimationFinished)));
                                break;

                            case TabWidget.TabAnimationDirection.Right:
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition + new Vector2(contentSize.x + screenExtens.width * 0.5f, 0)).OnFinish(a => OnHideFinished(onAnimationFinished)));
                                break;
                        }
                        break;

                    case TabWidget.TabAnimationType.MoveVertical:
                        switch (direction)
                        {
                            case TabWidget.TabAnimationDirection.Top:
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition + new Vector2(0, contentSize.y + screenExtens.height * 0.5f)).OnFinish(a => OnHideFinished(onAnimationFinished)));
                                break;

                            case TabWidget.TabAnimationDirection.Bottom:
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition - new Vector2(0, contentSize.y + screenExtens.height * 0.5f)).OnFinish(a => OnHideFinished(onAnimationFinished)));
                                break;
                        }
                        break;

                    default:
                        // With no animation the content is hidden and the callback runs
                        // immediately.
                        OnHideFinished(onAnimationFinished);
                        break;
                }
            }
        }

        /// <summary>
        /// Deactivates the panel before calling back, so the widget's chained ShowTabContent runs
        /// only after the old panel is gone.
        /// </summary>
        private void OnHideFinished(System.Action onAnimationFinished)
        {
            Content.gameObject.SetActive(false);
            onAnimationFinished();
        }

        /// <summary>
        /// Animated checks slide via StartAnimation; unanimated ones snap straight to the selected
        /// offset. The widget is told either way and ignores the call if the tab is already current
        /// or a switch is running.
        /// </summary>
        public override void Check(bool bAnimate = true)
        {
            base.Check(bAnimate);

            if (bAnimate)
            {
                StartAnimation();
            }
            else if (moveAnimation)
            {
                gameObject.transform.localPosition = initialPosition + SelectedOffset;
            }

            if (tabWidget != null)
            {
                tabWidget.OnTabButtonSelected(this);
            }
        }

        /// <summary>
        /// Without animation the button's position and sorting order are left as they are.
        /// </summary>
        public override void Uncheck(bool bAnimate = true)
        {
            base.Uncheck(bAnimate);

            if (bAnimate)
            {
                StartAnimation();
            }
        }

        /// <summary>
        /// Tapping a checked tab does nothing; an unchecked tab can only become checked while the
        /// widget is not switching.
        /// </summary>
        public override void ToggleChecked()
        {
            if (!Checked && !tabWidget.InTransition)
            {
                base.ToggleChecked();
            }
        }

        private void StartAnimation()
        {
            InTransition = true;

            if (tabWidget != null)
            {
                if (moveAnimation)
                {
                    // The button moves for twice the content time, so 0.125 s becomes 0.25 s. The
                    // target reads Checked now, which is why this runs after base.Check or
                    // base.Uncheck.
                    RunAction(new NodeActionMoveTo(tabWidget.AnimationTime * 2, initialPosition + (Checked ? SelectedOffset : Vector3.zero)).OnFinish(a => InTransition = false));
                }
                if (changeOrderInLayer)
                {
                    // Adds +OrderIncrementation when checked and -OrderIncrementation when
                    // unchecked.
                    this.IncSortingOrderRecursively(Checked ? OrderIncrementation : -OrderIncrementation);
                }
            }
        }
    } 
}
