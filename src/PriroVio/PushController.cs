/*
 * Registers the device for push notifications and keeps the resulting state, and feeds push
 * payloads into the inbox and a queue of message actions. Registration goes through GCMWrapper,
 * whose callback stores the device token and calls OnRegistered. OnRegistered keeps retrying once
 * a second until a user and locale exist, then marks the service initialized. CreateEndPoint then
 * waits for that state and posts the token to the game backend; a successful reply sets
 * HasEndpoint. Queued PushMessages run only once the service is active and the game is idle, and
 * the queue is locked on both the adding and the draining side.
 */
namespace PriroVio
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using TaldaRio;
    using TaldaRio.Extensions;
    using UnityEngine;

    public class PushController : MonoBehaviour
    {
        public const string EnablePushKey = "ps.config.push.enable";
        /// <summary>
        /// When set, NotificationsEnabled always reads true and its setter stores true whatever
        /// value it is given.
        /// </summary>
        public bool NotificationsAlwaysEnbaled;
        private List<PushMessage> pendingMessages = new List<PushMessage>();

        public string DeviceToken { get; private set; }

        public Boolean Initialized { get; private set; }

        public Boolean HasEndpoint { get; private set; }

        /// <summary>
        /// Needs all three steps: a registration callback that reached OnRegistered, a successful
        /// endpoint reply, and a non-empty token.
        /// </summary>
        public Boolean IsServiceActive
        {
            get
            {
                return ((this.Initialized && this.HasEndpoint) && !string.IsNullOrEmpty(this.DeviceToken));
            }
        }

        public String ARN { get; private set; }

        public String UID { get; private set; }

        public String Idfa { get; private set; }

        public Boolean EnableInAppNotifications { get; private set; }

        public Boolean NotificationsEnabled
        {
            get
            {
                // A missing preference reads as 1, so notifications are on by default.
                return (this.NotificationsAlwaysEnbaled || (PlayerPrefs.GetInt("ps.config.push.enable", 1) == 1));
            }
            set
            {
                if (this.NotificationsAlwaysEnbaled)
                {
                    value = true;
                }
                PlayerPrefs.SetInt("ps.config.push.enable", value ? 1 : 0);
                GCMWrapper.EnableNotifications(value);
            }
        }

        private void Start()
        {
            this.RegisterDevice();
            this.EnableInAppNotifications = BaseSettings<ProjectSettings>.GetInstance().GameSettings.PushNotifications.EnableInAppNotifications;
            GCMWrapper.EnableNotifications(this.NotificationsEnabled);
        }

        private void OnDestroy()
        {
            this.UnregisterDevice();
        }

        /// <summary>
        /// Holds the lock while draining the queue so AddPendingPushMessage cannot change the list
        /// mid-loop. It walks backwards so removals are safe. A message whose Execute returns
        /// Pending stays queued and is tried again next frame; any other result drops it.
        /// </summary>
        private void LateUpdate()
        {
            List<PushMessage> pendingMessages = this.pendingMessages;
            Monitor.Enter(pendingMessages);
            try
            {
                if ((this.CanProcessMessages() && (this.pendingMessages.Count > 0)))
                {
                    for (Int32 i = this.pendingMessages.Count - 1; i >= 0; i--)
                    {
                        PushMessage message = this.pendingMessages[i];
                        if (message.Execute() != PushMessage.PushActionResult.Pending)
                        {
                            this.pendingMessages.RemoveAt(i);
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(pendingMessages);
            }
        }

        public Boolean CanProcessMessages()
        {
            // Messages wait while the service is inactive, during a scene transition, with no game
            // controller or current scene, or while the connection has a running job.
            return (this.IsServiceActive && (!Transition.IsTransitioning && ((PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null) && ((PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene != null) && !PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.HasRunningJob()))));
        }

        public void RegisterDevice()
        {
            Debug.Log("Registering device for push notifications");
            // A no-op when already active. Otherwise the state is reset, and registration needs a
            // configured sender id. A false return from Register also leaves the state cleared.
            if (this.IsServiceActive)
            {
                Debug.Log("Device already registered");
            }
            else
            {
                this.Clear();
                ProjectSettings instance = BaseSettings<ProjectSettings>.GetInstance();
                if (string.IsNullOrEmpty(instance.GameSettings.PushNotifications.GoogleConsoleProjectId))
                {
                    Debug.LogWarning("sender id is null");
                    this.Clear();
                }
                else if (!GCMWrapper.Register(delegate (String regId) {
                    this.DeviceToken = regId;
                    this.OnRegistered();
                }, new String[] { instance.GameSettings.PushNotifications.GoogleConsoleProjectId }))
                {
                    Debug.LogError("Failed to initialize GCM, GooglePlayService missing?");
                    this.Clear();
                }
            }
        }

        private void CheckForDeviceToken()
        {
        }

        public void UnregisterDevice()
        {
            Debug.Log("Unregistering device from push notifications");
            // Only an initialized device is unregistered; Clear runs first so IsServiceActive
            // turns false at once.
            if (!this.Initialized)
            {
                Debug.Log("Device is not registered");
            }
            else
            {
                this.Clear();
                GCMWrapper.Unregister();
            }
        }

        private void Clear()
        {
            this.DeviceToken = null;
            this.Initialized = false;
            this.HasEndpoint = false;
        }

        /// <summary>
        /// Reschedules itself every second until ReadyToStart passes. A missing advertising id is
        /// only logged; Initialized is still set.
        /// </summary>
        private void OnRegistered()
        {
            if (this.ReadyToStart())
            {
                this.Initialized = true;
                this.Idfa = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FindAdvertisingId();
                if (this.Idfa == null)
                {
                    Debug.LogError("Failed to initialize SNS Push notifications because no IDFA could be found!");
                }
            }
            else
            {
                PSPluginController.Instance.AddDeferredAction(new Action(this.OnRegistered), 1f, false);
            }
        }

        public void OnTravelToSceneCompleted(String prevScene, String newScene)
        {
            // Entering a login scene triggers registration again, which does nothing if the
            // service is already active.
            if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.GetSceneType() == Scene.SceneType.Login)
            {
                this.RegisterDevice();
            }
        }

        private Boolean ReadyToStart()
        {
            // Ready means a non-zero user id and a non-empty locale code.
            return (((PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser != 0L ) && !string.IsNullOrEmpty(Locales.GetInstance().LocaleCode)));
        }

        public void CreateEndPoint(Boolean isLogin)
        {
            // Until a token exists and the device is initialized, the call reschedules itself one
            // second later with the same isLogin value.
            if (!string.IsNullOrEmpty(this.DeviceToken) && this.Initialized)
            {
                ProjectSettings instance = BaseSettings<ProjectSettings>.GetInstance();
                string url = string.Format("{0}/api/amazonSNS/createEndPoint/{1}", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost, PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdVideoGame);
                Dictionary<string, string> post = new Dictionary<string, string>();
                // Only the login endpoint sends idUser; the device endpoint posts only device,
                // platform, locale and optional affiliate data.
                if (isLogin)
                {
                    post.Add("idUser", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser.ToString());
                }
                post.Add("idfa", this.Idfa);
                post.Add("environment", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Platform);
                if (instance.GameSettings.AffiliateSettings.IsAffiliateApp && !string.IsNullOrEmpty(instance.GameSettings.AffiliateSettings.AffiliateId))
                {
                    post.Add("idAffiliate", instance.GameSettings.AffiliateSettings.AffiliateId);
                }
                post.Add("locale", Locales.GetInstance().LocaleCode);
                post.Add("deviceToken", this.DeviceToken);
                WWW www = HTTPClient.GetInstance().SendForm(url, post, delegate (string text) {
                    Hashtable table = XUPorterJSON.MiniJsonExtensions.hashtableFromJson(text);
                    // Success needs a "success" key whose text is "true", ignoring case. The ARN
                    // and UID keep their previous values when the reply leaves those keys out.
                    if ((table != null) && (table.Contains("success") && table["success"].ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        Debug.Log($"SNS Endpoint created: {text}");
                        this.ARN = !table.Contains("endPointArn") ? this.ARN : table["endPointArn"].ToString();
                        this.UID = !table.Contains("uid") ? this.UID : table["uid"].ToString();
                        this.HasEndpoint = true;
                    }
                    else
                    {
                        object reason = ((table == null) || !table.ContainsKey("reason")) ? "unknown error" : table["reason"];
                        Debug.LogWarning($"Failed to setup SNS Endpoint with backend: {reason}");
                        // Both a rejected reply and a transport error unregister the device. That
                        // clears the token and flags, so the service has to register again.
                        this.UnregisterDevice();
                    }
                }, delegate (string error) {
                    Debug.LogWarning($"Failed to setup SNS Endpoint with backend: {error}");
                    this.UnregisterDevice();
                }, 30f);
                if (www != null)
                {
                    Debug.Log($"Creating SNS {(!isLogin ? "Device" : "Login")} Endpoint: {www.url}?{post.ToUrl()}");
                }
            }
            else
            {
                PSPluginController.Instance.AddDeferredAction(delegate {
                    this.CreateEndPoint(isLogin);
                }, 1f, false);
            }
        }

        public void AddPendingPushMessage(PushMessage message)
        {
            // Null messages and UnknownAction messages are ignored, and the Contains check keeps a
            // message from being queued twice.
            if ((message != null) && (message.ActionType != PushMessage.PushActionType.UnknownAction))
            {
                List<PushMessage> pendingMessages = this.pendingMessages;
                Monitor.Enter(pendingMessages);
                try
                {
                    if (!this.pendingMessages.Contains(message))
                    {
                        this.pendingMessages.Add(message);
                    }
                }
                finally
                {
                    Monitor.Exit(pendingMessages);
                }
            }
        }

        public void NotifyPushMessageProcessed(PSMessage<PushMessage> message)
        {
            if (((message != null) && (message.PayLoad != null)) && message.PayLoad.IsValid())
            {
                // A processed push is stored in the inbox flagged to auto-process. The plain
                // NotifyPushMessage path instead flags it to show a notification, and only when
                // in-app notifications are enabled in the project settings.
                PSPluginController.Instance.InboxController.AddMessage(new InboxController.InboxMessage(message.PayLoad).SetAutoProcess(true));
            }
        }

        public void NotifyPushMessage(PSMessage<PushMessage> message)
        {
            if (((message != null) && (message.PayLoad != null)) && (message.PayLoad.IsValid() && this.EnableInAppNotifications))
            {
                PSPluginController.Instance.InboxController.AddMessage(new InboxController.InboxMessage(message.PayLoad).SetShowNotification(true));
            }
        }

        public void NotifyNativeInitialized(String message)
        {
            List<InboxController.InboxMessage> messages = new List<InboxController.InboxMessage>();
            Hashtable table = XUPorterJSON.MiniJsonExtensions.hashtableFromJson(message);
            // Rebuilds inbox messages from the native message log under "ps.push.msglog". Entries
            // that are not hashtables are skipped, and the inbox gets a single batch only when at
            // least one message was built.
            if (table.ContainsKey("ps.push.msglog"))
            {
                ArrayList list = table["ps.push.msglog"] as ArrayList;
                foreach (object entryObject in list)
                {
                    Hashtable entry = entryObject as Hashtable;
                    if (entry != null)
                    {
                        InboxController.InboxMessage item = new InboxController.InboxMessage(new PushMessage(entry));
                        messages.Add(item);
                    }
                }
            }
            if (messages.Count > 0)
            {
                PSPluginController.Instance.InboxController.AddMessages(messages);
            }
        }
    }
}
