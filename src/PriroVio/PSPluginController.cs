/*
 * Acts as the persistent Unity-side hub of a native Android plugin. On awake it attaches the push,
 * vibration and inbox controllers to its own GameObject, then initializes the Java side, whose
 * string messages it routes to the push controller. It keeps two pieces of shared state: one-shot
 * callbacks keyed by a short id, which AddCallback fills and InvokeCallback drains, and a
 * lock-guarded list of timed actions that LateUpdate runs once their deadline passes. Login and
 * logout events send the current user id to the native side through GCMWrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using XUPorterJSON;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PSPluginController : PersistentSingleton<PSPluginController, ShowInHierarchy>
    {
		/// <summary>
		/// Pairs an action with a delay measured on the real-time clock, so time scale does not
		/// affect it. The deadline is set at construction: created at 10.0 s with Time 2, it
		/// expires after 12.0 s.
		/// </summary>
		public class DeferredAction
		{
			public readonly Action Action;
			public readonly float Time;
			public readonly bool IsLooping;

			public DeferredAction(Action action, float time, bool isLooping)
			{
				Action = action;
				Time = time;
				EndTime = UnityEngine.Time.realtimeSinceStartup + Time;
				IsLooping = isLooping;
			}

			public float EndTime { get; private set; }

			public bool Expired()
			{
				// The comparison is strictly greater, so a zero-delay action still waits until the
				// clock has moved past its creation time.
				return UnityEngine.Time.realtimeSinceStartup > EndTime;
			}

			public void Execute()
			{
				// Exceptions are logged rather than rethrown, so one failing action cannot stop
				// LateUpdate from running the rest of the list.
				try
				{
					Action();
                }
                catch (Exception e)
                {
	                Debug.LogWarning(string.Format("Failed to execute deferred action {0} with error {1}", Action, e));
                }

                // A looping action is rescheduled from the moment it ran, not from its old
                // deadline, so late frames push later runs back rather than letting them catch up.
                if (IsLooping)
                {
	                EndTime = UnityEngine.Time.realtimeSinceStartup + Time;
                }
			}
		}

        public const string NOTIFICATIONS_ALWAYS_ON_PROP    = "game.notifications.alwaysenbaled";

        private const string CLASS_NAME                     = "unity.talsavik.com.psplugin.unity.PSUnityWrapper";

        /// <summary>
        /// Last id handed out by AddCallback; the next search starts just above it.
        /// </summary>
        private short callbackIdGen;
        private readonly Dictionary<short, Action<Hashtable>> callbacks = new Dictionary<short, Action<Hashtable>>();

        /// <summary>
        /// Every access in this class locks on the list itself.
        /// </summary>
        private List<DeferredAction> executeDeferred = new List<DeferredAction>();

        public PSPluginController()
        {
        }

        public string TAG
        {
            // Uses the singleton's GameObject name as the log prefix and falls back to the fixed
            // tag when no instance exists.
            get { return Instance ? Instance.name : "PSPLUGIN"; }
        }

        public PushController PushController { get; private set; }

        public VibrationController VibrationController { get; private set; }

        public InboxController InboxController { get; private set; }

        protected override void OnAwake()
        {
            base.OnAwake();

            Debug.Log(string.Format("[{0}] PSPlugin Enabled", TAG));

            PushController = this.GetOrAddComponent<PushController>();
            VibrationController = this.GetOrAddComponent<VibrationController>();
            InboxController = this.GetOrAddComponent<InboxController>();

            using (AndroidJavaClass pluginClass = new AndroidJavaClass(CLASS_NAME))
            {
                // Called after the controllers are assigned, so a native reply to
                // OnNativeInitialized can reach PushController.
                pluginClass.CallStatic("Initialize");
            }
        }

        public void OnReceivedGlobalProperties()
        {
	        SetupNotifications();
        }

        private void SetupNotifications()
        {
	        if (PushController != null)
	        {
		        // The global flag defaults to true when absent. When on, it forces notifications
		        // enabled; when off, it leaves the current setting unchanged.
		        PushController.NotificationsAlwaysEnbaled = GameController.GetGlobalFlag(NOTIFICATIONS_ALWAYS_ON_PROP, true);
		        if (PushController.NotificationsAlwaysEnbaled)
		        {
			        PushController.NotificationsEnabled = true;
		        }
	        }
        }

        protected override void OnStart()
        {
			// A login with no player yet is ignored, so the native side keeps whatever user id it
			// had before.
			GameController.Instance.OnLoginCompleted += () => {
				if (GameController.Instance.Client.Player != null)
					OnPlayerReady(GameController.Instance.Client.Player);
			};
			GameController.Instance.OnLogoutCompleted += OnPlayerLogout;

			// Also run from OnReceivedGlobalProperties, so the flag is read again whenever that
			// method is called.
			SetupNotifications();
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
        }

        protected override void OnPause(bool pauseStatus)
        {
            base.OnPause(pauseStatus);

            using (AndroidJavaClass pluginClass = new AndroidJavaClass(CLASS_NAME))
            {
                // Mirrors Unity's pause state to the native plugin's pause and resume methods.
                if (pauseStatus)
                    pluginClass.CallStatic("onPause");
                else
                    pluginClass.CallStatic("onResume");
            }
        }

		void LateUpdate()
		{
			lock (executeDeferred)
			{
				if (executeDeferred.Count > 0)
				{
					// Walks backwards so that RemoveAt never shifts entries not yet visited. A
					// one-shot action is removed before it runs, so it is gone even if it fails;
					// looping actions stay and reset their deadline inside Execute. Locks are
					// reentrant, so an action may add deferred actions on this thread, and entries
					// appended at the end are not reached in this pass.
					for (int i = executeDeferred.Count - 1; i >= 0; --i)
					{
						if (executeDeferred[i].Expired())
						{
							var deferredAction = executeDeferred[i];
							if (!deferredAction.IsLooping)
							{
								executeDeferred.RemoveAt(i);
							}
							deferredAction.Execute();
						}
					}
				}
            }
		}

		// ---------------------------------------------------
		// Callbacks

		public static short AddCallback(Action<Hashtable> callback)
		{
			var callbacks = Instance.callbacks;
			// Searches upward from the last id for a free key; short arithmetic wraps, so after
			// 32767 the next candidate is -32768. For example, last id 4 with 5 in use returns 6.
			var id = Instance.callbackIdGen;
			do
			{
				++id;
			} while(callbacks.ContainsKey(id));

			Instance.callbackIdGen = id;

			callbacks.Add(id, callback);
			return id;
		}

		public void InvokeCallback(string message)
		{
			var msg = message.hashtableFromJson();

            // The native reply must carry callback_id in its JSON. The entry is removed before the
            // callback is queued, so each callback runs at most once and a repeated reply only
            // logs an error.
            var callbackId = Convert.ToInt16(msg["callback_id"]);
            if (callbacks.ContainsKey(callbackId))
            {
				var cb = callbacks[callbackId];
				callbacks.Remove(callbackId);

				// The callback is handed to TaskRunner rather than run here, and it receives the
				// whole parsed message.
				TaskRunner.QueueOnMainThread(() => {
					cb(msg);
				});
            }
            else
            {
                Debug.LogError("could not find callback for message " + message);
            }
        }

		// ------------------------------------------------
		// Deferred / Scheduled Actions

		public void AddDeferredAction(DeferredAction action)
		{
			lock (executeDeferred)
			{
				executeDeferred.Add(action);
			}
		}

		public void AddDeferredAction(Action action, float time, bool isLooping = false)
		{
			AddDeferredAction(new DeferredAction(action, time, isLooping));
		}

        /// <summary>
        /// Removes only this exact instance.
        /// </summary>
        public void ClearDeferredAction(DeferredAction action)
        {
			lock (executeDeferred)
			{
				executeDeferred.Remove(action);
			}
        }

		public void ClearDeferredAction(Action action)
		{
			lock (executeDeferred)
			{
				// Removes every entry whose delegate compares equal to the given one, so the same
				// delegate scheduled twice is cleared in one call.
				executeDeferred.RemoveAll(p => {
					return p.Action == action;
				});
			}
		}
			

        // ----------------------------------------------
		// Connection, Talsavik

        public void OnConnection()
        {
        }

        public void OnConnectionLost()
        {
        }

        protected override void OnTravelToSceneCompleted(string prevScene, string newScene)
        {
            base.OnTravelToSceneCompleted(prevScene, newScene);
            
            if (PushController != null)
            {
                PushController.OnTravelToSceneCompleted(prevScene, newScene);
            }
        }

        public void OnPlayerReady(Player player)
        {
            // The player argument is not read; the id comes from GameClient.
            GCMWrapper.SetLastIDUser(GameClient.Instance.IdUser.ToString());
        }

        public void OnPlayerLogout()
        {
            // After logout the native side receives "0" in place of a user id.
            GCMWrapper.SetLastIDUser("0");
        }

        public static bool CheckPlayServices()
        {
            using (AndroidJavaClass pluginClass = new AndroidJavaClass(CLASS_NAME))
            {
                // Static, and called by GCMWrapper.Register before any registration attempt.
                return pluginClass.CallStatic<bool>("CheckPlayServices");
            }
        }

        public static void KeepScreenAlwaysOn()
        {
            using (AndroidJavaClass pluginClass = new AndroidJavaClass(CLASS_NAME))
            {
                pluginClass.CallStatic("KeepScreenAlwaysOn");
            }
        }

        // -----------------------------------------
        // Native Notifications

        /// <summary>
        /// This is invoked by the native code whenever a native part
        /// has been initialized in order to confirm that its status has 
        /// reached the Unity side.
        /// </summary>
        /// <param name="message">Message.</param>
		public void OnNativeInitialized(string message) 
        {
            // The payload is converted at byte level before it is forwarded to PushController.
            message = UnicodeUtils.FromUnicodeToStringByteLevel(message);

            if (Debug.isDebugBuild) 
            {
                Debug.Log(string.Format("[{0}] native part has been initialized", TAG));
            }

            if (PushController != null)
            {
                PushController.NotifyNativeInitialized(message);
            }
        }

        public void OnPushMessageProcessed(string message)
        {
			if (Debug.isDebugBuild) Debug.Log(string.Format("[{0}] OnPushMessageProcessed :: {1}", TAG, message));

            if (PushController != null)
            {
                // Both push callbacks wrap the raw string in a PSMessage; they differ only in
                // which PushController notification receives it.
                PushController.NotifyPushMessageProcessed(new PSMessage<PushMessage>(message));
            }            
        }

        public void OnPushMessage(string message)
		{
			if (Debug.isDebugBuild) Debug.Log(string.Format("[{0}] OnPushMessage :: {1}", TAG, message));

            if (PushController != null)
            {
                PushController.NotifyPushMessage(new PSMessage<PushMessage>(message));
            }
        }
    }
}
