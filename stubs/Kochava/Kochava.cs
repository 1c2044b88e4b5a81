// Stand-in for the Kochava SDK (Kochava): tracking calls are dropped.
public static class Kochava
{
    public static void Initialize(string appId, bool incognitoMode, bool requestAttribution, bool limitAdTracking, bool debugMode)
    {
    }

    public static void FireEvent(string eventName, string eventData)
    {
    }
}
