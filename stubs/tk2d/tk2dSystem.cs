// Stand-in for 2D Toolkit (tk2d): tk2dSystem. Resources named by the game load through UnityEngine.Resources.
using UnityEngine;

public class tk2dSystem
{
    // The tk2d platform name (asset resolution) in use; the game sets it from the screen.
    public static string CurrentPlatform = string.Empty;

    public static T LoadResourceByName<T>(string resourceName) where T : Object
    {
        return Resources.Load<T>(resourceName);
    }
}
