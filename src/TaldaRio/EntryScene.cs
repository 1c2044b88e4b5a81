using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Entry scene - scene which call must initializing of singleton objects of game.
    /// </summary>
    public class EntryScene : MonoBehaviour
    {
        public virtual void Awake()
        {
            // Caps frames to save battery; sleep timeout keeps the screen on during play.
            Application.targetFrameRate = 30;
            
            // Set system to never sleep
            Screen.sleepTimeout = SleepTimeout.NeverSleep; 

            // Touching these singletons creates them here, before any later scene needs them.
            PersistentSingleton<HTTPClient, HideInHierarchy>.GetInstance();
            PersistentSingleton<TaskRunner,  HideInHierarchy>.GetInstance();
            
            BaseSettings<ProjectSettings>.GetInstance();
            GameObject.Instantiate(Resources.Load("AndroidImmersiveMode"));
                        
            // Picks the 2D Toolkit asset platform for this screen before any sprites load.
            tk2dSystem.CurrentPlatform = ScreenUtils.CurrentScreenTk2dPlatform();
        }
    }
}
