using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// The in-game inbox: push messages and pending gifts, each kept once by its id. It sits on
    /// the PSPluginController object. Adding a message lets the data react first (a toast shows,
    /// a processed push runs), and only persistent data stays in the list.
    /// </summary>
    public class InboxController : MonoBehaviour
    {
        public enum MessageType
        {
            Push,
            Gift,
        }

        /// <summary> count messages were added from position index on. </summary>
        public delegate void OnNewMessagesDelegate(int index, int count);

        /// <summary> The message that was at position index has been removed. </summary>
        public delegate void OnMessageRemovedDelegate(int index, InboxMessage message);

        public event OnNewMessagesDelegate OnNewMessages;
        public event OnMessageRemovedDelegate OnMessageRemoved;

        /// <summary>
        /// What an inbox entry shows and does; PushMessage and GiftMessage are the two kinds.
        /// </summary>
        public interface IInboxMessageData
        {
            void Init(InboxMessage message);
            string GetMessage();
            string GetTitle();
            bool CanBeProcessed();
            bool IsValid();
            /// <summary> False for data that is only shown once, such as a toast. </summary>
            bool IsPersistent();
            MessageType GetMessageType();
            /// <summary> Unique in the inbox, for example "GIFT:12". </summary>
            string GetId();
            /// <summary> Called when the message arrives while the game runs. </summary>
            void OnNotify();
            void OnDelete();
            bool CanBeDeleted();
            bool ViewMessage();
            bool ProcessMessage();
        }

        public class InboxMessage
        {
            public InboxMessage(IInboxMessageData data)
            {
                MessageData = data;
                Unread = true;
            }

            public IInboxMessageData MessageData { get; private set; }

            /// <summary> The bar of the inbox popup that shows this message, if any. </summary>
            public PriroVio.InboxMessageWidget MsgWidget { get; set; }

            public bool Unread { get; private set; }

            /// <summary> Run as soon as it is added, as for a push the player already opened. </summary>
            public bool AutoProcess { get; private set; }

            /// <summary> Notify the data when it is added, as for a push that arrives in game. </summary>
            public bool ShowNotification { get; private set; }

            public InboxMessage SetAutoProcess(bool autoProcess)
            {
                AutoProcess = autoProcess;
                return this;
            }

            public InboxMessage SetShowNotification(bool showNotification)
            {
                ShowNotification = showNotification;
                return this;
            }

            /// <summary> Marks the message read and lets the data show it. </summary>
            public bool ViewMessage()
            {
                bool wasUnread = Unread;
                Unread = false;
                bool shown = MessageData.ViewMessage();
                if (wasUnread)
                    UpdateSceneNotifications();
                return shown;
            }

            internal void MarkRead()
            {
                Unread = false;
            }
        }

        private readonly List<InboxMessage> messages = new List<InboxMessage>();

        public List<InboxMessage> MessageList
        {
            get { return messages; }
        }

        public int Count
        {
            get { return messages.Count; }
        }

        public int UnreadCount
        {
            get
            {
                int count = 0;
                foreach (InboxMessage message in messages)
                    if (message.Unread)
                        count++;
                return count;
            }
        }

        public void AddMessage(InboxMessage message)
        {
            int index = messages.Count;
            if (Add(message))
            {
                if (OnNewMessages != null)
                    OnNewMessages(index, 1);
            }
            UpdateSceneNotifications();
        }

        public void AddMessages(List<InboxMessage> newMessages)
        {
            int index = messages.Count;
            int added = 0;
            foreach (InboxMessage message in newMessages)
            {
                if (Add(message))
                    added++;
            }
            if (added > 0 && OnNewMessages != null)
                OnNewMessages(index, added);
            UpdateSceneNotifications();
        }

        /// <summary>
        /// Adds the message at the end, after removing one with the same id. Returns whether it
        /// stayed in the list.
        /// </summary>
        private bool Add(InboxMessage message)
        {
            if (message == null || message.MessageData == null)
                return false;

            IInboxMessageData data = message.MessageData;
            data.Init(message);

            if (message.ShowNotification)
                data.OnNotify();
            if (message.AutoProcess)
            {
                // A push the player opened from the device is read already.
                message.MarkRead();
                data.ProcessMessage();
            }

            if (!data.IsPersistent())
                return false;

            RemoveMessage(data.GetId());
            messages.Add(message);
            return true;
        }

        public bool RemoveMessage(string id)
        {
            int index = messages.FindIndex(m => m.MessageData.GetId() == id);
            if (index < 0)
                return false;

            InboxMessage message = messages[index];
            messages.RemoveAt(index);
            if (OnMessageRemoved != null)
                OnMessageRemoved(index, message);
            UpdateSceneNotifications();
            return true;
        }

        public void RemoveAllMessages()
        {
            for (int i = messages.Count - 1; i >= 0; i--)
            {
                InboxMessage message = messages[i];
                messages.RemoveAt(i);
                if (OnMessageRemoved != null)
                    OnMessageRemoved(i, message);
            }
            UpdateSceneNotifications();
        }

        /// <summary> The corner badges add up unread counts on the scene's next tick. </summary>
        private static void UpdateSceneNotifications()
        {
            Scene scene = GameController.GetCurrentScene();
            if (scene != null)
                scene.UpdateNotifications();
        }
    }
}
