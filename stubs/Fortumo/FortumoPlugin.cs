// Stand-in for the Fortumo mobile-payments plugin (Fortumo.FortumoPlugin): the plugin initialises, but nothing is ever
// billed: every purchase answers the callback with "failed".
namespace Fortumo
{
    public class FortumoPlugin
    {
        public delegate void FortumoCallback(string result);

        private static FortumoCallback callback;

        public static bool Initialized { get; private set; }

        public static void InitFortumo(FortumoCallback operationCallback)
        {
            callback = operationCallback;
            Initialized = true;
        }

        public static void MakePurchase(string itemId)
        {
            if (callback != null)
            {
                callback("failed");
            }
        }
    }
}
