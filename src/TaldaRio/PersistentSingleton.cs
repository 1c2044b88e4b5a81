using System;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// A component with one instance for the whole run, kept across scene loads. The instance is
    /// registered for the T of the declared base, so a subclass (NumbiesGameClient for GameClient)
    /// is found through PersistentSingleton&lt;GameClient, ...&gt;. A second instance destroys
    /// itself. TFlag tells whether GetInstance may create the object (not with ICanNotSpawn) and
    /// whether that object is hidden from the hierarchy.
    /// </summary>
    public abstract class PersistentSingleton<T, TFlag> : MonoBehaviour
        where T : MonoBehaviour
        where TFlag : PersistentSingletonFlag
    {
        private static T instance;

        private static bool applicationIsQuitting;

        /// <summary>The instance, created on first use as GetInstance does.</summary>
        public static T Instance
        {
            get { return GetInstance(); }
        }

        /// <summary>
        /// True once the instance has been destroyed or the application is quitting, until a new
        /// instance registers.
        /// </summary>
        public static bool IsDead { get; private set; }

        public static T GetInstance()
        {
            if (instance != null)
            {
                return instance;
            }

            // Nothing is spawned while quitting, nor for singletons that a scene must hold.
            if (applicationIsQuitting || typeof(ICanNotSpawn).IsAssignableFrom(typeof(TFlag)))
            {
                return null;
            }

            GameObject go = new GameObject(typeof(T).Name);
            if (typeof(IHideInHierarchy).IsAssignableFrom(typeof(TFlag)))
            {
                go.hideFlags = HideFlags.HideInHierarchy;
            }

            // Awake registers the new component as the instance.
            go.AddComponent<T>();
            return instance;
        }

        private bool IsTheInstance
        {
            get { return ReferenceEquals(instance, this); }
        }

        private void Awake()
        {
            if (instance != null && !IsTheInstance)
            {
                Debug.LogWarning("A second " + typeof(T).Name + " was created; it destroys itself");
                // The object goes too when it holds nothing but this duplicate.
                if (GetComponents<Component>().Length <= 2)
                {
                    Destroy(gameObject);
                }
                else
                {
                    Destroy(this);
                }
                return;
            }

            instance = this as T;
            IsDead = false;
            applicationIsQuitting = false;
            DontDestroyOnLoad(gameObject);

            // GameController.NotifyTravelComplete tells of every scene that has loaded.
            GameController.OnTravelComplete -= OnTravelToSceneCompleted;
            GameController.OnTravelComplete += OnTravelToSceneCompleted;

            OnAwake();
        }

        private void Start()
        {
            if (IsTheInstance)
            {
                OnStart();
            }
        }

        private void LateUpdate()
        {
            if (IsTheInstance)
            {
                OnLateUpdate();
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (IsTheInstance)
            {
                OnPause(pauseStatus);
            }
        }

        private void OnApplicationQuit()
        {
            applicationIsQuitting = true;
            IsDead = true;
        }

        private void OnDestroy()
        {
            if (!IsTheInstance)
            {
                return;
            }

            GameController.OnTravelComplete -= OnTravelToSceneCompleted;
            OnShutdown();
            instance = null;
            IsDead = true;
        }

        protected virtual void OnAwake()
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnLateUpdate()
        {
        }

        protected virtual void OnPause(bool pauseStatus)
        {
        }

        protected virtual void OnShutdown()
        {
        }

        protected virtual void OnTravelToSceneCompleted(string prevScene, string newScene)
        {
        }
    }
}
