/*
 * Switches the visible content among the TabButtons found under this node. OnStart initializes
 * every child button, checks only DefaultTab, and makes it CurrentTab. When a button reports
 * selection, OnTabButtonSelected locks the widget with InTransition and unchecks every other
 * button. It then hides the current panel and shows the new one in that order.
 * OnTabChangeCompleted fires OnTabChanged, updates CurrentTab and releases the lock. GetDirection
 * chooses the slide direction from where the two buttons sit.
 */
using UnityEngine;

namespace TaldaRio
{
    public class TabWidget : Node
    {
        /// <summary>
        /// The first argument is the tab being left and may be null when no tab was current.
        /// </summary>
        public delegate void OnTabChangedDelegate(TabButton oldTabButton, TabButton newTabButton); 

        public enum TabAnimationType
        {
            None,
            Fade,
            MoveHorizontal,
            MoveVertical,
        }

        public enum TabAnimationDirection
        {
            Left,
            Right,
            Top,
            Bottom,
        }

        public OnTabChangedDelegate OnTabChanged;
        public TabButton DefaultTab;
        /// <summary>
        /// Set when a switch starts and cleared in OnTabChangeCompleted; TabButton.ToggleChecked
        /// reads it to block taps mid-switch.
        /// </summary>
        public bool InTransition;

        public TabAnimationType AnimationType = TabAnimationType.MoveHorizontal;
        /// <summary>
        /// Seconds per content animation; buttons move in twice this time. OnAwake clamps negative
        /// values to 0.
        /// </summary>
        public float AnimationTime = 0.125f;

        public TabButton CurrentTab { get; private set; }

        protected override void OnAwake()
        {
            base.OnAwake();

            AnimationTime = Mathf.Max(0, AnimationTime);
        }

        protected override void OnStart()
        {
            base.OnStart();

            var tabs = GetComponentsInChildren<TabButton>();
            for (int i = 0; i < tabs.Length; i++)
            {
                // Only the button equal to DefaultTab starts checked; if DefaultTab is null none
                // does.
                tabs[i].Init(this, tabs[i].Equals(DefaultTab));
            }

            CurrentTab = DefaultTab;
        }

        protected override void OnDie()
        {
            base.OnDie();
        }

        /// <summary>
        /// OnTabChanged runs before CurrentTab is replaced, so the handler still receives the old
        /// tab as its first argument.
        /// </summary>
        private void OnTabChangeCompleted(TabButton newTabButton)
        {
            if (OnTabChanged != null)
            {
                OnTabChanged(CurrentTab, newTabButton);
            }

            CurrentTab = newTabButton;
            InTransition = false;
        }

        public void OnTabButtonSelected(TabButton tabButton)
        {
            // Ignores reentrant requests during a switch, null buttons and reselection of the
            // current tab.
            if (InTransition || tabButton == null || tabButton.Equals(CurrentTab))
            {
                return;
            }

            InTransition = true;

            var tabs = GetComponentsInChildren<TabButton>();
            foreach (var t in tabs)
            {
                // Every other tab is set unchecked so only the chosen one stays checked.
                if (!t.Equals(tabButton))
                {
                    t.SetChecked(false);
                }
            }

            if (CurrentTab == null)
            {
                var direction = GetDirection(null, tabButton);

                tabButton.ShowTabContent(() =>
                    {
                        OnTabChangeCompleted(tabButton);
                    }, direction);
            }
            else
            {
                var direction = GetDirection(CurrentTab, tabButton);

                // Hiding finishes first, then showing starts, then completion runs; both
                // animations use the same direction.
                CurrentTab.HideTabContent(
                    () => tabButton.ShowTabContent(() =>
                        {
                            OnTabChangeCompleted(tabButton);
                        }, direction),
                    direction);
            }
        }

        /// <summary>
        /// Fade ignores direction, so Left is only a placeholder there. For horizontal moves, a
        /// centre x of 100 for a and 300 for b gives Left. For vertical moves, Top is chosen when
        /// a's centre is higher than b's.
        /// </summary>
        private TabAnimationDirection GetDirection(TabButton a, TabButton b)
        {
            if (AnimationType == TabAnimationType.Fade)
                return TabAnimationDirection.Left;

            // With no previous tab the default is Left for horizontal moves and Top otherwise.
            if (a == null)
                return (AnimationType == TabAnimationType.MoveHorizontal) ? TabAnimationDirection.Left : TabAnimationDirection.Top;

            var sizeA = a.GetMaxBounds();
            var sizeB = b.GetMaxBounds();
            if (AnimationType == TabAnimationType.MoveHorizontal)
            {
                return (sizeA.center.x < sizeB.center.x) ? TabAnimationDirection.Left : TabAnimationDirection.Right;
            }
            else // vertical
            {
                return (sizeA.center.y > sizeB.center.y) ? TabAnimationDirection.Top : TabAnimationDirection.Bottom;
            }
        }
    } 
}
