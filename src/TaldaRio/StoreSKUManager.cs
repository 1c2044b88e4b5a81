/*
 * Fetches the product ids for the current platform's store from the game server and turns them
 * into a JSON purchasing configuration built from three text templates. While playing, the request
 * goes through the HTTP client singleton; otherwise it runs as a blocking request. Both paths pick
 * the store's list from the response and pass the result to the caller's callback with a success
 * flag. The JSON is a header, one package entry per product id and a footer.
 */
using System;
using System.Collections;
using System.Text;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public static class StoreSKUManager
    {
        public static readonly string UnibillCachedConfigPath = "com.outlinegames.unibill.cached.config";
        public static readonly string StoreNameIos = "ITUNES";
        public static readonly string StoreNameAndroid = "PLAYSTORE";

        public static void RequestDevicePayments(Action<string, bool> onRequest)
        {
            Debug.Log(":StoreSKUManager: Requesting SKU's ");

            var settings = BaseSettings<ProjectSettings>.GetInstance();
            var currentPlatform = settings.GetCurrentPlatformSettings().Platform;
            var host = settings.GameSettings.ProdGameHost;
            var videoGameId = settings.GameSettings.Id;
            // Uses the production host from project settings, giving a URL of the form
            // host/api/payment/platform/gameId/devicePayments.
            var url = string.Format("{0}/api/payment/{1}/{2}/devicePayments", host, currentPlatform, videoGameId);

            // Outside play mode the request runs through the blocking editor path instead of the
            // HTTP client singleton.
            if (Application.isPlaying)
            {
                RuntimeGet(url, onRequest);
            }
            else
            {
                EditorGet(url, onRequest);
            }
        }

        private static void EditorGet(string url, Action<string, bool> onRequest)
        {
            var request = new WWW(url);
            // Spins until the request finishes, blocking the calling thread for the whole
            // download.
            while (request.isDone == false) { }
            if (request.error == null)
            {
                var hashtable = request.text.FromJSONString();
                var platformSettings = ProjectSettings.GetPlatformSettings();
                var platform = platformSettings.Platform;
                var isAndroid = platform == ProjectSettings.SupportedPlatforms.Android;

                // The response maps store names to product id lists; Android reads the play store
                // entry and every other platform reads the iOS entry, and a missing or non-list
                // entry gives null.
                var skusByProvider = hashtable[isAndroid ? StoreNameAndroid : StoreNameIos] as ArrayList;
                var json = BuildJson(skusByProvider);
                Debug.LogError(json);
                onRequest(json, true);
            }
            else
            {
                Debug.LogWarning(":StoreSKUManager: Error requesting SKU's: " + request.error);
                // Failure passes an empty string and false.
                onRequest(string.Empty, false);
            }
        }

        private static void RuntimeGet(string url, Action<string, bool> onRequest)
        {
            PersistentSingleton<HTTPClient, HideInHierarchy>.Instance.Get(url, delegate(string text)
                {
                    var hashtable = text.FromJSONString();
                    var platformSettings = ProjectSettings.GetPlatformSettings();
                    var platform = platformSettings.Platform;
                    var isAndroid = platform == ProjectSettings.SupportedPlatforms.Android;
                    var skusByProvider = hashtable[isAndroid ? StoreNameAndroid : StoreNameIos] as ArrayList;
                    // Success is reported as true even when BuildJson returns an empty string for
                    // a missing list.
                    onRequest(BuildJson(skusByProvider), true);
                },
                delegate(string error)
                {
                    Debug.LogWarning(":StoreSKUManager: Error requesting SKU's: " + error);
                    onRequest(string.Empty, false);
                }, 30);
        }

        private static string BuildJson(IEnumerable skus)
        {
            // A null list yields an empty string instead of a configuration.
            if (skus.IsNull())
            {
                Debug.LogWarning(":StoreSKUManager: Can't build runtime JSON. Reason: No skus available");
                return string.Empty;
            }

            var value = new StringBuilder();
            value.Append(BuildJsonHeader());
            value.Append(BuildJsonPackages(skus));
            value.Append(BuildJsonFooter());

            return value.ToString();
        }

        private static string BuildJsonHeader()
        {
            var jsonTextAsset = Resources.Load<TextAsset>("Common/UnibillTemplates/header");
            var platformSettings = ProjectSettings.GetPlatformSettings();
            var macBundleIdentifier = platformSettings.BundleIdentifier;
            var androidBundleIdentifier = platformSettings.GooglePlayPublicKey;

            // The header template is a composite format string: {0} takes the bundle identifier
            // and {1} the public key value from the platform settings, so its literal JSON braces
            // must be doubled.
            return String.Format(jsonTextAsset.text, macBundleIdentifier, androidBundleIdentifier);
        }

        private static string BuildJsonPackages(IEnumerable skus)
        {
            var jsonTextAsset = Resources.Load<TextAsset>("Common/UnibillTemplates/package-template");
            var value = new StringBuilder();
            foreach (var sku in skus)
            {
                // Each product id fills {0} of the package template, so three ids give three
                // concatenated entries.
                value.Append(string.Format(jsonTextAsset.text, sku));
            }

            return value.ToString();
        }

        private static string BuildJsonFooter()
        {
            var jsonTextAsset = Resources.Load<TextAsset>("Common/UnibillTemplates/footer");
            // Formatting with no arguments turns the template's doubled braces into single ones,
            // in the same way as the header and package templates.
            return string.Format(jsonTextAsset.text);
        }
    }
}
