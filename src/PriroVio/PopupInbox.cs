/*
 * Shows the player's inbox messages as a scrolling list of message bars inside a popup, and keeps
 * that list in step with the shared inbox controller. Any change to the inbox (new, removed or
 * processed messages) calls UpdateMessages. It clears the bars, queues a reversed copy of the
 * controller's messages and parks the scroll holder off-screen. OnUpdate then builds the bars from
 * that queue a few per frame. When the queue is empty, LateUpdate calls OnMessagesSpawned, which
 * sets the scroll limits, brings the holder back and ends loading. IsLoading, pendingMessages and
 * messageList are the state these steps share.
 */
namespace PriroVio
{
    using System;
    using System.Collections.Generic;
    using TaldaRio;
    using TaldaRio.Extensions;
    using UnityEngine;

    public class PopupInbox : Popup
    {
        public const int SPAWN_RATE = 1;
        public GameObject WidgetMessageBar;
        private ScrollZone scrollZone;
        private GameObject scrollHolder;
        private tk2dTextMesh lableMessages;
        private tk2dTextMesh labelInformation;
        private Spinner spriteLoadingSprinner;
        private Button buttonDeleteAll;
        /// <summary>
        /// Spawned bar objects in spawn order; the last entry is the anchor the next bar is
        /// parented to.
        /// </summary>
        private List<GameObject> messageList = new List<GameObject>();
        /// <summary>
        /// Work queue for the spawner, stored reversed and consumed from its end, so bars still
        /// appear in the controller's original order.
        /// </summary>
        private List<InboxController.InboxMessage> pendingMessages = new List<InboxController.InboxMessage>();

        /// <summary>
        /// True from UpdateMessages until OnMessagesSpawned finishes; OnUpdate spawns and
        /// LateUpdate finishes only while it is set.
        /// </summary>
        public Boolean IsLoading { get; private set; }

        protected override void OnAwake()
        {
            base.OnAwake();
            this.GetChildButton("ButtonClose").Map(delegate(Button button)
            {
                button.OnTouched = delegate {
                    this.Close();
                };
            });
            this.buttonDeleteAll = this.GetChildButton("ButtonDeleteAll");
            this.buttonDeleteAll.Map(delegate(Button button)
            {
                button.OnTouched = delegate {
                    this.DeleteAll();
                };
            });
            // Each handler is removed before it is added so that a second OnAwake cannot subscribe
            // it twice; OnDie and OutroTween remove the same delegates.
            PSPluginController.Instance.InboxController.OnMessageRemoved -= new InboxController.OnMessageRemovedDelegate(this.OnMessageDeleted);
            PSPluginController.Instance.InboxController.OnMessageRemoved += new InboxController.OnMessageRemovedDelegate(this.OnMessageDeleted);
            PSPluginController.Instance.InboxController.OnNewMessages -= new InboxController.OnNewMessagesDelegate(this.OnNewMessages);
            PSPluginController.Instance.InboxController.OnNewMessages += new InboxController.OnNewMessagesDelegate(this.OnNewMessages);
            this.lableMessages = this.GetChildLabel("LabelMessages");
            this.labelInformation = this.GetChildLabel("LabelInformation");
            this.labelInformation.SetActive(false);
            this.spriteLoadingSprinner = this.GetChildWidget<Spinner>("SpriteLoadingSprinner");
            this.scrollZone = this.GetChildWidget<ScrollZone>("ScrollZone");
            this.scrollZone.OnScrolled += new Action<ScrollZone>(this.OnScrollList);
            // Both scroll limits start at zero and stay there until OnMessagesSpawned measures the
            // spawned bars.
            this.scrollZone.ScrollMovementMinimum = 400f;
            this.scrollZone.ShouldLimitScroll = true;
            this.scrollZone.ScrollLimitsX = Vector3.zero;
            this.scrollZone.ScrollLimitsY = Vector3.zero;
            this.scrollHolder = this.GetChildGameObject("ScrollHolder");
        }

        /// <summary>
        /// Copies only the scroll zone's y onto the holder and keeps its x and z, so the horizontal
        /// off-screen shift used while loading is not undone by scrolling.
        /// </summary>
        private void OnScrollList(ScrollZone scroll)
        {
            if (this.scrollHolder)
            {
                Vector3 localPosition = this.scrollHolder.transform.localPosition;
                localPosition.y = scroll.ScrollPosition.y;
                this.scrollHolder.transform.localPosition = localPosition;
            }
        }

        public override void IntroTween()
        {
            // The popup starts 1000 units below its resting place and springs back to the origin
            // over one second with an elastic ease; the scroll zone is pushed 40 units along z
            // before the move.
            base.transform.position = new Vector3(0f, -1000f, 0f);
            Vector3 position = this.scrollZone.gameObject.transform.position;
            Vector3 shiftedPosition = new Vector3(position.x, position.y, position.z + 40f);
            this.scrollZone.gameObject.transform.position = shiftedPosition;
            NodeActionMoveTo action = new NodeActionMoveTo(1f, Vector2.zero, false, new Interpolator.ElasticOut(0.6f));
            base.RunAction(action, null);
        }

        protected override void OnDie()
        {
            base.OnDie();
            if (PSPluginController.Instance != null)
            {
                PSPluginController.Instance.InboxController.OnMessageRemoved -= new InboxController.OnMessageRemovedDelegate(this.OnMessageDeleted);
                PSPluginController.Instance.InboxController.OnNewMessages -= new InboxController.OnNewMessagesDelegate(this.OnNewMessages);
            }
        }

        /// <summary>
        /// Unsubscribes and clears the bars first, so no inbox event can rebuild the list during
        /// the 0.3 s elastic shrink. OnPreDestroy listeners then get this popup, and only after
        /// that is the object destroyed.
        /// </summary>
        public override void OutroTween()
        {
            if (PSPluginController.Instance != null)
            {
                PSPluginController.Instance.InboxController.OnMessageRemoved -= new InboxController.OnMessageRemovedDelegate(this.OnMessageDeleted);
                PSPluginController.Instance.InboxController.OnNewMessages -= new InboxController.OnNewMessagesDelegate(this.OnNewMessages);
            }
            this.ClearSpawnedMessages();
            NodeActionScaleTo scaleDown = new NodeActionScaleTo(0.3f, 0f, false) {
                Interpolator = new Interpolator.ElasticIn(1f)
            };
            NodeActionInvoke notifyPreDestroy = new NodeActionInvoke(delegate {
                this.OnPreDestroy.Map<OnPreDestroyDelegate>(delegate (OnPreDestroyDelegate act) { act(this); });
            });
            NodeActionInvoke destroySelf = new NodeActionInvoke(delegate {
                UnityEngine.Object.Destroy(base.gameObject);
            });
            NodeActionSequence action = new NodeActionSequence(new NodeAction[] { scaleDown, notifyPreDestroy, destroySelf });
            // When the action cannot be run, the same notify-then-destroy steps happen at once, so
            // listeners are told in both paths.
            if (!base.RunAction(action, null))
            {
                this.OnPreDestroy.Map<OnPreDestroyDelegate>(delegate (OnPreDestroyDelegate act) { act(this); });
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }

        private void ClearSpawnedMessages()
        {
            // Walks backwards so that each RemoveAt only shifts entries that have already been
            // visited; also drops any still-queued messages.
            for (int i = this.messageList.Count - 1; i >= 0; i--)
            {
                GameObject go = this.messageList[i];
                this.messageList.RemoveAt(i);
                Utils.Destroy(go);
            }
            this.pendingMessages.Clear();
        }

        private void OnNewMessages(int index, int count)
        {
            this.UpdateMessages();
        }

        /// <summary>
        /// Viewing a message only changes the unread figure, so only the counter is refreshed. New,
        /// processed or deleted messages rebuild the whole list through UpdateMessages.
        /// </summary>
        private void OnMessageViewed(WidgetMessageBar msgBar)
        {
            this.UpdateMessageCount();
        }

        private void OnMessageProcessed(WidgetMessageBar msgBar)
        {
            this.UpdateMessages();
        }

        private void OnMessageDeleted(int index, InboxController.InboxMessage message)
        {
            this.UpdateMessages();
        }

        public override void PreInit()
        {
            base.PreInit();
            this.UpdateMessages();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            // Spawning happens only on frames where CheckInputs passes, and also only during
            // loading.
            if (this.CheckInputs())
            {
                if (this.IsLoading && (this.pendingMessages.Count > 0))
                {
                    // Takes at most two messages per frame from the end of the queue. With 5
                    // queued, firstIndex is max(0, 3) = 3, so indexes 4 and 3 are spawned and
                    // removed, leaving 3. With 1 queued, firstIndex is 0 and only one is taken.
                    int firstIndex = Mathf.Max(0, (this.pendingMessages.Count - 1) - 1);
                    for (int i = this.pendingMessages.Count - 1; i >= firstIndex; i--)
                    {
                        if (this.pendingMessages[i] != null)
                        {
                            GameObject objectInstance;
                            // The first bar goes straight under the scroll holder. Each later one
                            // is parented to the previous bar's "VirtualPositionNext" child, which
                            // chains the bars into a column.
                            if (this.messageList.Count == 0)
                            {
                                objectInstance = base.InstantiateObject(this.WidgetMessageBar, this.scrollHolder.transform, Vector3.zero);
                            }
                            else
                            {
                                objectInstance = base.InstantiateObject(this.WidgetMessageBar, this.messageList[this.messageList.Count - 1].transform.FindChild("VirtualPositionNext").transform, Vector3.zero);
                            }
                            objectInstance.name = "WidgetAchievementBar" + this.messageList.Count;
                            WidgetMessageBar component = objectInstance.GetComponent<WidgetMessageBar>();
                            if (component != null)
                            {
                                component.OnMessageViewed = new Action<WidgetMessageBar>(this.OnMessageViewed);
                                component.SetMessage(this.pendingMessages[i]);
                            }
                            this.messageList.Add(objectInstance);
                        }
                        // The entry is removed even when it was null, so a null message never
                        // stalls the queue.
                        this.pendingMessages.RemoveAt(i);
                    }
                }
            }
        }

        public override void LateUpdate()
        {
            base.LateUpdate();
            // Also covers an empty inbox: UpdateMessages leaves the queue empty, so loading
            // finishes on the first LateUpdate and shows the no-messages text.
            if (this.IsLoading && (this.pendingMessages.Count == 0))
            {
                this.OnMessagesSpawned();
            }
        }

        /// <summary>
        /// Rebuilds from scratch: the holder is moved left by twice the camera's screen width so
        /// half-built bars stay out of view, old bars are destroyed, and the controller's list is
        /// copied and reversed for the end-first spawner.
        /// </summary>
        private void UpdateMessages()
        {
            this.IsLoading = true;
            this.scrollHolder.transform.localPosition = new Vector3(-this.CurrentScene.MainCamera.ScreenExtents.size.x * 2f, this.scrollHolder.transform.localPosition.y, this.scrollHolder.transform.localPosition.z);
            this.ClearSpawnedMessages();
            if ((PSPluginController.Instance.InboxController.MessageList != null) && (PSPluginController.Instance.InboxController.MessageList.Count > 0))
            {
                this.pendingMessages.AddRange(PSPluginController.Instance.InboxController.MessageList);
                this.pendingMessages.Reverse();
            }
            this.labelInformation.text = TaldaRio.Locales.GetInstance().Get("PopupInbox.Loading", new object[0]);
            this.labelInformation.SetActive(true);
            this.spriteLoadingSprinner.SetActive(true);
            this.spriteLoadingSprinner.Play();
            this.UpdateMessageCount();
        }

        /// <summary>
        /// Shows "unread / total" and enables Delete All only while the inbox holds at least one
        /// message.
        /// </summary>
        private void UpdateMessageCount()
        {
            if (this.lableMessages)
            {
                this.lableMessages.text = $"{PSPluginController.Instance.InboxController.UnreadCount} / {PSPluginController.Instance.InboxController.Count}";
            }
            if (this.buttonDeleteAll != null)
            {
                this.buttonDeleteAll.Enable(PSPluginController.Instance.InboxController.Count > 0);
            }
        }

        /// <summary>
        /// Finishes loading. The information label stays visible only for an empty inbox, where it
        /// switches to the no-messages text.
        /// </summary>
        private void OnMessagesSpawned()
        {
            int count = PSPluginController.Instance.InboxController.Count;
            this.labelInformation.SetActive(count == 0);
            this.spriteLoadingSprinner.SetActive(false);
            this.spriteLoadingSprinner.Stop();
            if (count == 0)
            {
                this.labelInformation.text = Locales.GetInstance().Get("PopupInbox.NoMessages", new object[0]);
            }
            if (this.messageList.Count > 0)
            {
                // Scroll limits come from the first bar's height y. The lower limit is 0.8125·y,
                // and the upper is the holder's total height minus 1.5·y. For y = 100 and a holder
                // 1000 tall, the limits are 81.25 and 850.
                float y = this.messageList[0].GetBounds().size.y;
                this.scrollZone.ScrollLimitsY.x = this.messageList[0].GetBounds().size.y * 0.8125f;
                this.scrollZone.ScrollLimitsY.y = (this.scrollHolder.GetMaxBounds().size.y - (y + (y / 2f)));
            }
            // Restores x to 0, undoing the off-screen shift made in UpdateMessages, while keeping
            // the scrolled y.
            this.scrollHolder.transform.localPosition = new Vector3(0f, this.scrollHolder.transform.localPosition.y, this.scrollHolder.transform.localPosition.z);
            this.IsLoading = false;
        }

        private void DeleteAll()
        {
            base.ShowDialog("Delete all messages", "Do you really want to delete all messages? This action can not be undone.", delegate (PopupGeneric.ResultCode res) {
                if (res == PopupGeneric.ResultCode.Accept)
                {
                    // Only a confirmed Accept deletes; the resulting OnMessageRemoved events rebuild
                    // the list.
                    PSPluginController.Instance.InboxController.RemoveAllMessages();
                }
            }, true, false, "InboxDeleteAll", null, null);
        }
    }
}
