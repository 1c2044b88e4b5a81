/*
 * Shows queued toast notifications in three stacked slots using a fixed pool of three toast
 * widgets. Toast data is queued by the Fire methods or AddNewToastData and taken on LateUpdate
 * whenever a widget is free and no scene transition is running. Widgets move between a free queue,
 * parked under a far-away object, and an in-use queue whose front is the oldest toast and the only
 * one timed to leave. When that toast leaves, the rest shift one slot toward the exit and the new
 * front starts its own timer.
 */
using Node = TaldaRio.Node;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace TaldaRio
{
    public class ToastManager : PersistentSingleton<ToastManager, ShowInHierarchy>
    {
        /// <summary>
        /// Toast data waiting for a free widget, in arrival order.
        /// </summary>
        private readonly Queue<WidgetToastData> dataQueu = new Queue<WidgetToastData>();
        /// <summary>
        /// Widgets on screen, oldest first; the front is the toast marked Last, and
        /// DismissActualToast removes it when called with no toast.
        /// </summary>
        private readonly Queue<WidgetToast> beingUsed = new Queue<WidgetToast>();
        /// <summary>
        /// Free widgets; together with beingUsed they hold the three pooled widgets.
        /// </summary>
        private readonly Queue<WidgetToast> unnused = new Queue<WidgetToast>();

        public WidgetToast exampleToast;

        /// <summary>
        /// Slot anchors ToastPosition0 to ToastPosition2; slot 2 is where the oldest toast sits and
        /// leaves from.
        /// </summary>
        private readonly Transform[] positions = new Transform[3];
        private GameObject farAway;
        protected override void OnAwake()
        {
            base.OnAwake();
            gameObject.name = "ToastManager";
            this.farAway = transform.FindChild("FarAway").gameObject;
            for (var i = 0; i < 3; i++)
            {
                positions[i] = transform.FindChild("AnchorTopRight/ToastPosition" + i);
                // Each pooled widget is created once, parked under FarAway and wired to
                // DismissTouchedToast.
                var toast = InstantiateObject(this.exampleToast.gameObject, this.farAway.transform).GetComponent<WidgetToast>();
                toast.OnManualDismiss += this.DismissTouchedToast;
                toast.name = "Toast" + i;
                unnused.Enqueue(toast);
            }
        }

        protected override void OnTravelToSceneCompleted(string prevScene, string newScene)
        {
            base.OnTravelToSceneCompleted(prevScene, newScene);
            var anchor = transform.FindChild("AnchorTopRight").GetComponent<tk2dCameraAnchor>();
            // After every scene change, the anchor is rebound to the new scene's object named
            // GameCamera.
            anchor.AnchorCamera = GameObject.Find("GameCamera").GetComponent<UnityEngine.Camera>();
        }

        protected virtual GameObject InstantiateObject(GameObject go, Transform parent)
        {
            return InstantiateObject(go, parent, UnityEngine.Vector2.zero);
        }

        protected virtual GameObject InstantiateObject(GameObject go, Transform parent, UnityEngine.Vector3 newPos)
        {
            var ins = (GameObject)Instantiate(go);
            ins.transform.parent = parent;
            ins.transform.localScale = UnityEngine.Vector3.one;
            ins.transform.localPosition = newPos;
            return ins;
        }

        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();
            this.CheckAndShowToast();
        }

        public void AddNewToastData<T1>(T1 data) where T1 : WidgetToastData
        {
            this.dataQueu.Enqueue(data);
        }

        public void AddNewToastData(Achievement achiev)
        {
            this.AddNewToastData<AchievementToastData>(new AchievementToastData(achiev, 3f, null));
        }

        private void CheckAndShowToast()
        {
            // While no widget is free, nothing is queued or a transition is running, the data
            // stays queued for a later frame.
            if (unnused.Count == 0)
            {
                return;
            }

            if (dataQueu.Count == 0)
            {
                return;
            }

            if (Transition.IsTransitioning)
            {
                return;
            }

            // Read before the dequeue, this equals 2 minus the toasts on screen: with none shown
            // the first toast goes to slot 2, the next to slot 1, then slot 0.
            var position = unnused.Count - 1;
            var toast = unnused.Dequeue();
            toast.InitData(dataQueu.Dequeue());
            // Only a toast that arrives when none are on screen gets the exit timer.
            this.ShowNewToast(toast, position, this.beingUsed.Count <= 0);
        }

        private void ShowNewToast(WidgetToast toast, int position, bool firstToExit)
        {
            this.beingUsed.Enqueue(toast);
            Adopt(toast.transform, positions[position]);

            toast.StopAllActions();
            // Later toasts only slide into their slot and wait; the first slides in, waits its
            // Delay, slides out and then releases its widget.
            NodeAction dismissAction = !firstToExit ?
                                                    this.CenterAction() :
                                                    new NodeActionSequence(
                                                       this.CenterAction(), new NodeActionDelay(toast.Data.Delay),
                                                      this.HideAction(), new NodeActionInvoke(() => this.DismissActualToast()));
            toast.Last = firstToExit; // the last one shall disappear first
            // Orders toasts by slot: slot 2 gives (2 - 3) * 10 - 50 = -60, slot 1 gives -70 and
            // slot 0 gives -80, so the oldest draws on top.
            var order = (position - this.positions.Length) * 10 - 50;
            toast.UpdateSortingOrder(order);
            toast.RunAction(dismissAction);
        }

        private void MoveActivesOneDown()
        {
            // Walks the queue oldest first, putting index 0 in slot 2, index 1 in slot 1, and so
            // on.
            var tArray = this.beingUsed.ToArray();
            for (var index = 0; index < tArray.Length; index++)
            {
                var position = this.positions.Length - 1 - index;
                var toast = tArray[index];
                // The y offset is kept, so each toast slides from where it was into its new slot.
                Adopt(toast.transform, positions[position], false);
                toast.StopAllActions();

                // Only the toast now in slot 2 gets the exit timer, which restarts from zero.
                var isLast = (position + 1) == this.positions.Length;
                NodeAction dismissAction = !isLast ?
                                                   this.CenterAction() :
                                                   new NodeActionSequence(
                                                      this.CenterAction(), new NodeActionDelay(toast.Data.Delay), this.HideAction(),
                                                      new NodeActionInvoke(() => this.DismissActualToast()));
                toast.Last = isLast; // the last one shall disappear first
                var order = (position - this.positions.Length) * 10 - 50;
                toast.UpdateSortingOrder(order);
                toast.StopAllActions();
                toast.RunAction(dismissAction);
            }
        }

        public void DismissTouchedToast(WidgetToast toast)
        {
            // Touches on any toast other than the exiting one are ignored.
            if (!toast.Last)
            {
                return;
            }
            // A zero-length center move and zero delay make the touched toast slide out at once.
            var dismissAction = new NodeActionSequence(this.CenterAction(0), new NodeActionDelay(0),
                                                      this.HideAction(), new NodeActionInvoke(() => this.DismissActualToast()));
            // Clearing Last stops a second touch from scheduling a second release while the
            // slide-out runs.
            toast.Last = false;
            toast.StopAllActions();
            toast.RunAction(dismissAction);
        }

        private void DismissActualToast(WidgetToast _toast = null)
        {
            // With no toast passed, the front of the in-use queue is released, which is the toast
            // marked Last.
            var toast = _toast ?? this.beingUsed.Dequeue();
            Adopt(toast.transform, farAway.transform);
            this.unnused.Enqueue(toast);

            // The remaining toasts shift toward slot 2, and the new front starts its timer.
            this.MoveActivesOneDown();
        }

        private static void Adopt(Transform child, Transform parent, bool resetY = true)
        {
            child.transform.parent = parent;
            child.transform.localScale = UnityEngine.Vector3.one;
            var pos = child.transform.localPosition;
            // Setting a parent keeps the world position, so x stays as an offset from the new
            // slot; with resetY the y offset is zeroed so a new toast only slides sideways, and z
            // is always zeroed.
            var newPos = new UnityEngine.Vector3(pos.x, resetY ? 0f : pos.y, 0f);
            child.transform.localPosition = newPos;
        }

        private NodeAction CenterAction(float lapse = 0.6f)
        {
            var interpol = Interpolator.Exp10Out;
            // Moves to the slot's origin with an exponential ease-out, 0.6 seconds by default.
            return new NodeActionMoveTo( lapse , UnityEngine.Vector2.zero, false, interpol);
        }

        private NodeAction HideAction(float lapse = 0.3f)
        {
            // Slides 500 units to the right of the slot, taking 0.3 seconds by default.
            return new NodeActionMoveTo(lapse, new UnityEngine.Vector3(500, 0, 0));
        }

        public static void FireToast(MessageToastData.MessageType type, string title, string message, float delay = 3f,
                                  WidgetToast.OnManualDismissDelegate onManualDismiss = null)
        {
            // Only queues the data; the toast appears on a later LateUpdate once a widget is free.
            Instance.AddNewToastData(new MessageToastData(type, title, message, delay, onManualDismiss));
        }
        public static void FireInfoToast(string title, string message)
        {
            FireToast(MessageToastData.MessageType.Info, title, message);
        }

        public static void FireErrorToast(string title, string message)
        {
            FireToast(MessageToastData.MessageType.Error, title, message);
        }
    }
}
