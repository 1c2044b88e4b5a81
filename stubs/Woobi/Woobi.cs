// Stand-in for the Woobi offer-wall SDK (WoobiBridge, WoobiEventListener): Init succeeds; no offer is ever available, so
// every popup or offer list answers with onErrorListener.
using System;

public class WoobiEventListener
{
    public delegate void OnInitializedDelegate();

    public delegate void OnShowPopupDelegate();

    public delegate void OnClosePopupDelegate();

    public delegate void OnErrorDelegate(string error);

    public static event OnInitializedDelegate onInitializedListener;

    public static event OnShowPopupDelegate onShowPopupListener;

    public static event OnClosePopupDelegate onClosePopupListener;

    public static event OnErrorDelegate onErrorListener;

    internal static void RaiseInitialized()
    {
        if (onInitializedListener != null)
        {
            onInitializedListener();
        }
    }

    internal static void RaiseError(string error)
    {
        if (onErrorListener != null)
        {
            onErrorListener(error);
        }
    }
}

public class WoobiBridge
{
    private const string NoOffers = "no offers available";

    public enum AD_TYPE
    {
        ALL,
        VIDEO,
        OFFER
    }

    /// <summary>
    /// A fixed text here, not a real SDK version number.
    /// </summary>
    public static string GetSdkVersion()
    {
        return "standin";
    }

    public static void Init()
    {
        WoobiEventListener.RaiseInitialized();
    }

    public static void ShowPopup(string appId, string clientId, string age, string gender, string country, AD_TYPE adType)
    {
        WoobiEventListener.RaiseError(NoOffers);
    }

    public static void ShowOffers(string appId, string clientId)
    {
        WoobiEventListener.RaiseError(NoOffers);
    }

    public static void ShowNonIncentivisedPopup(string appId, string clientId)
    {
        WoobiEventListener.RaiseError(NoOffers);
    }
}
