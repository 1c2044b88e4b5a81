// Stand-in for the Google Mobile Ads (AdMob) Unity plugin (GoogleMobileAds.Api): no ad is ever available. LoadAd reports
// failure through AdFailedToLoad; as the SDK's events come after the call, a handler attached after LoadAd still gets it.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public enum AdPosition
    {
        Top,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public static readonly AdSize SmartBanner = new AdSize(0, 0);

        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }
    }

    public class AdRequest
    {
        private AdRequest(Dictionary<string, string> extras)
        {
            Extras = extras;
        }

        public Dictionary<string, string> Extras { get; private set; }

        public class Builder
        {
            private readonly Dictionary<string, string> extras = new Dictionary<string, string>();

            public Builder AddExtra(string key, string value)
            {
                extras[key] = value;
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest(new Dictionary<string, string>(extras));
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    // What BannerView and InterstitialAd share: the events and a load that always fails.
    public abstract class StandInAd
    {
        private const string NoFill = "No fill";

        private EventHandler<AdFailedToLoadEventArgs> adFailedToLoad;
        private bool loadFailed;

        protected StandInAd(string adUnitId)
        {
            AdUnitId = adUnitId;
        }

        public string AdUnitId { get; private set; }

        public bool IsDestroyed { get; private set; }

        public event EventHandler<EventArgs> AdLoaded;

        public event EventHandler<EventArgs> AdOpened;

        public event EventHandler<EventArgs> AdClosed;

        public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad
        {
            add
            {
                adFailedToLoad += value;
                // LoadAd sets loadFailed and nothing clears it, not even Destroy, so each handler
                // added afterwards is called once right away; the plugin's own events never call a
                // handler when it is added.
                if (loadFailed && value != null)
                {
                    value(this, new AdFailedToLoadEventArgs { Message = NoFill });
                }
            }
            remove
            {
                adFailedToLoad -= value;
            }
        }

        public void LoadAd(AdRequest request)
        {
            loadFailed = true;
            if (adFailedToLoad != null)
            {
                adFailedToLoad(this, new AdFailedToLoadEventArgs { Message = NoFill });
            }
        }

        public void Destroy()
        {
            IsDestroyed = true;
            AdLoaded = null;
            AdOpened = null;
            AdClosed = null;
            adFailedToLoad = null;
        }
    }

    public class BannerView : StandInAd
    {
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) : base(adUnitId)
        {
            AdSize = adSize;
            Position = position;
        }

        public AdSize AdSize { get; private set; }

        public AdPosition Position { get; private set; }

        public bool IsShown { get; private set; }

        public void Show()
        {
            // A banner that never loaded shows nothing.
        }

        public void Hide()
        {
            IsShown = false;
        }
    }

    public class InterstitialAd : StandInAd
    {
        public InterstitialAd(string adUnitId) : base(adUnitId)
        {
        }

        /// <summary>
        /// Always false, so code that waits for a load never calls Show; the plugin returns true
        /// once an interstitial has loaded.
        /// </summary>
        public bool IsLoaded()
        {
            return false;
        }

        public void Show()
        {
            // An interstitial that never loaded shows nothing.
        }
    }
}
