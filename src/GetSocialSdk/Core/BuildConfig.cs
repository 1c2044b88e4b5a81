/*
 * Holds the Unity SDK version string as a compile-time constant.
 */
namespace GetSocialSdk.Core
{
    public static class BuildConfig
    {
        public const string UnitySdkVersion = "4.0.3";
    }
}
