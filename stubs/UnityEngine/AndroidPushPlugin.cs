// Stand-in for the device side of the game's native push plugin (unity.talsavik.com.psplugin): Google Play services
// are there and a GCM registration answers a fixed device token. Messages from the plugin to the game (OnPushMessage,
// OnPushMessageProcessed, OnNativeInitialized of PSPluginController) are the host's `send` command.
namespace UnityEngine
{
    public static class AndroidPushPlugin
    {
        /// <summary>The token a registration answers.</summary>
        public const string DeviceToken = "stand-in-gcm-device-token";

        /// <summary>The answer of the plugin's static methods that return a value; false for any other class or method.</summary>
        public static bool TryAnswer(string className, string methodName, out object answer)
        {
            answer = null;
            if (className == "unity.talsavik.com.psplugin.unity.PSUnityWrapper" && methodName == "CheckPlayServices")
            {
                answer = true;
            }
            else if (className == "unity.talsavik.com.psplugin.gcm.PSGcmWrapper" && methodName == "Register")
            {
                answer = DeviceToken;
            }
            return answer != null;
        }
    }
}
