/*
 * Plugin contract that reports whether the plugin can run on this device.
 */
namespace GetSocialSdk.Core
{
    public interface IPlugin
    {
        bool IsAvailableForDevice ();
    }
}
