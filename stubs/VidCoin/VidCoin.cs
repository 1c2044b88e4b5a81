// Stand-in for the VidCoin SDK (VidCoin component): no video is ever available for any placement, so no view appears and
// the event lists are never called.
using System;
using System.Collections.Generic;

public class VidCoin : UnityEngine.MonoBehaviour
{
    public static List<Action> OnCampaignsUpdate = new List<Action>();
    public static List<Action> OnViewWillAppear = new List<Action>();
    public static List<Action<Dictionary<string, object>>> OnViewDidDisappear = new List<Action<Dictionary<string, object>>>();
    public static List<Action<Dictionary<string, object>>> OnDidValidateView = new List<Action<Dictionary<string, object>>>();

    public static string GameId { get; private set; }

    public static Dictionary<string, string> UserDictionary { get; private set; }

    public static void StartWithGameId(string gameId)
    {
        GameId = gameId;
    }

    public static void UpdateUserDictionary(Dictionary<string, string> userDictionary)
    {
        UserDictionary = userDictionary;
    }

    public static bool VideoIsAvailableForPlacement(string placementCode)
    {
        return false;
    }

    public static void PlayAdForPlacementCode(string placementCode, bool enableValidationPopup)
    {
    }
}
