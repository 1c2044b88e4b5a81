// Stand-in for the device side of the game's native Google+ login (unity.talsavik.com.psplugin.login.GooglePlusLogin):
// a Connect answers through PSPluginController.InvokeCallback, as the plugin's message does. A Connect that is not
// silent signs the device's one account in (fixed ids and tokens below); a silent one answers success only while signed in.
using System.Linq;

namespace UnityEngine
{
    public static class AndroidGooglePlusPlugin
    {
        public const string ClassName = "unity.talsavik.com.psplugin.login.GooglePlusLogin";
        public const string IdToken = "standin-google-id-token";

        public static bool Connected;

        public static void Reset()
        {
            Connected = false;
        }

        /// <summary>Handles a call on the plugin's instance; false for any other method.</summary>
        public static bool TryCall(string methodName, object[] args, out object answer)
        {
            answer = null;
            switch (methodName)
            {
                case "Connect":
                    bool silent = (bool)args[0];
                    Connected = Connected || !silent;
                    string reply = Connected
                        ? "{\"callback_id\":" + args[1] + ",\"success\":true,\"scope\":\"profile email\",\"accountId\":\"200000000000001\","
                          + "\"accountName\":\"tester.gplus@example.com\",\"idToken\":\"" + IdToken + "\",\"token\":\"standin-google-access-token\"}"
                        : "{\"callback_id\":" + args[1] + ",\"success\":false}";
                    StandInEngine.RunOnMainThread(() =>
                    {
                        GameObject plugin = StandInEngine.SceneObjects().LastOrDefault(go => go.name == "PSPluginController");
                        if (plugin != null)
                        {
                            plugin.SendMessage("InvokeCallback", reply, SendMessageOptions.RequireReceiver);
                        }
                    });
                    return true;
                case "IsConnected":
                    answer = Connected;
                    return true;
                case "Disconnect":
                    Connected = false;
                    return true;
            }
            return false;
        }
    }
}
