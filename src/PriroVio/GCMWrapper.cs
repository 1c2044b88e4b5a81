/*
 * Passes push registration, notification toggling and the current user id to a static Java plugin
 * class through Unity's Android bridge. Each call opens its own class handle and disposes it when
 * the call returns. Registration is the only path that checks Play Services first, and the only
 * one that gets a value back: a device id, returned synchronously.
 */
using System;
using UnityEngine;

namespace PriroVio
{
    public class GCMWrapper
    {
        private const string CLASS_NAME = "unity.talsavik.com.psplugin.gcm.PSGcmWrapper";
        private const string FAKE_DEVICE_ID = "FAKE_DEVICE_ID";

        #region public
        
        public static bool Register(Action<string> OnRegisterCallback, params string[] senderId)
        {
            // Without Play Services no native call is made and the callback never runs. Returning
            // false tells the caller that registration did not start.
            if (!PSPluginController.CheckPlayServices())
                return false;

            using (AndroidJavaClass PluginClass = new AndroidJavaClass(CLASS_NAME))
            {
                // Sender ids go to Java as one comma-separated string, so ("a", "b") becomes "a,b"
                // and an empty array becomes an empty string.
                string value = string.Join(",", senderId);
                string device_id = PluginClass.CallStatic<string>("Register", value);
                
                if (OnRegisterCallback != null)
                {
                    // The callback runs synchronously with the id returned by the native call,
                    // before true is returned.
                    OnRegisterCallback(device_id);
                }
                
                return true;
            }
        }

        public static void Unregister()
        {
            using (AndroidJavaClass PluginClass = new AndroidJavaClass(CLASS_NAME))
            {
                PluginClass.CallStatic("Unregister");
            }
        }

        public static void EnableNotifications(bool enbale)
        {
            using (AndroidJavaClass PluginClass = new AndroidJavaClass(CLASS_NAME))
            {
                if (enbale)
                    PluginClass.CallStatic("EnableNotifications");
                else
                    PluginClass.CallStatic("DisableNotifications");
            }
        }

        public static void SetLastIDUser(string IDUser)
        {
            using (AndroidJavaClass PluginClass = new AndroidJavaClass(CLASS_NAME))
            {
                PluginClass.CallStatic("SetLastIDUser", IDUser);
            }
        }
        #endregion public
    }
}
