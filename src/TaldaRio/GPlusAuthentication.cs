/*
 * Signs in through a native Android login plugin, reached with Unity's Java bridge, and exchanges
 * the result for server credentials. The plugin object is created on first use, given the server
 * OAuth client id, and cached in a static field. Connect is the core: Status calls it silently,
 * while WithLoggedInAccount calls it interactively. It registers a callback with
 * PSPluginController and turns the plugin's Hashtable reply into GPlusCredentials or null.
 * RequestCredentials then posts those values as a form, together with the shared extra parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PriroVio;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public static class GPlusAuthentication
    {
        /// <summary>
        /// When Connect returns an instance, all five fields are present and non-empty.
        /// </summary>
        public class GPlusCredentials
        {
            public string Scope;
            public string AccountId;
            public string AccountName;
            public string IdToken;
            public string Token;
        }

        /// <summary>
        /// Stays null until the gplusLogin getter first runs.
        /// </summary>
        static AndroidJavaObject _gplusLogin;
        static AndroidJavaObject gplusLogin
        {
            get
            {
                // On first access the Java class handle is disposed by the using block, while the
                // returned instance is kept. ServerClientId is set before any call reaches the
                // plugin.
                if (_gplusLogin == null)
                {
                    using (var pluginClass = new AndroidJavaClass("unity.talsavik.com.psplugin.login.GooglePlusLogin"))
                    {
                        _gplusLogin = pluginClass.CallStatic<AndroidJavaObject>("GetInstance");
                        _gplusLogin.SetStatic("ServerClientId", BaseSettings<ProjectSettings>.GetInstance().GooglePlusSettings.ServerOAuthClientId);
                    }
                }
                return _gplusLogin;
            }
        }

        /**
         * Internal Connection method.
         */
        static void Connect(bool silent, Action<GPlusCredentials> callback)
        {
            // silent is passed through unchanged, and the plugin receives whatever AddCallback
            // returns in place of the delegate.
            gplusLogin.Call("Connect", silent, PSPluginController.AddCallback(new Action<Hashtable>((Hashtable response) =>
            {
                GPlusCredentials res = new GPlusCredentials();
                bool success = false;
                // Each TryGet must find its key and the value must be non-empty. The && chain
                // stops at the first miss, so a reply with success true but no "token" still
                // yields null.
                if (response.TryGet("success", ref success) && success
                    && response.TryGet("scope", ref res.Scope) && !string.IsNullOrEmpty(res.Scope)
                    && response.TryGet("accountId", ref res.AccountId) && !string.IsNullOrEmpty(res.AccountId)
                    && response.TryGet("accountName", ref res.AccountName) && !string.IsNullOrEmpty(res.AccountName)
                    && response.TryGet("idToken", ref res.IdToken) && !string.IsNullOrEmpty(res.IdToken)
                    && response.TryGet("token", ref res.Token) && !string.IsNullOrEmpty(res.Token)
                )
                {
                    callback(res);
                }
                else
                {
                    // success false and any missing field both collapse into null, so callers
                    // cannot tell which check failed.
                    callback(null);
                }
            })));
        }

        /**
         * Login.
         * Can Return in response in three different ways.
         * A) Success method
         * B) Error due to (bad right/account choosing/etc)
         * C) Nothing, when pressing back/closing the window.
         */
        public static void WithLoggedInAccount(Action<GPlusCredentials> onSuccess, Action onError)
        {
            // A null result from Connect is the only thing that separates success from error here.
            Connect(false, (res) =>
            {
                if (res != null)
                {
                    onSuccess(res);
                    return;
                }
                else
                {
                    onError();
                    return;
                }
            });
        }

        public static bool IsConnected()
        {
            // Synchronous call across the Java bridge that returns the plugin's current state.
            return gplusLogin.Call<bool>("IsConnected");
        }

        public static void Disconnect()
        {
            gplusLogin.Call("Disconnect");
        }

        public static void Status(Action<GPlusCredentials> onSuccess, Action onError)
        {
            // A silent connect counts as success only if the plugin also reports a connection when
            // the reply arrives.
            Connect(true, (res) =>
            {
                if (IsConnected() && res != null)
                {
                    onSuccess(res);
                }
                else
                {
                    onError();
                }
            });
        }

        /**
         * Grabs the talsavik credentials using the google plus credentials.
         *
         * @param {GPlusCredentials} gpc - Google Plus credentials.
         * @param {Action<TalsavikCredentials>} onSuccess - Action called on success.
         * @param {Action<TalsavikCredentials.Error>} onError - Action called when error.
         */
        public static void RequestCredentials(
            GPlusCredentials gpc,
            Action<TalsavikCredentials> onSuccess,
            Action<TalsavikCredentials.Error> onError
        )
        {
            RequestCredentials(gpc, null, onSuccess, onError);
        }

        public static void MatchGPlusAccount(
            GPlusCredentials gpc,
            string talsavikToken,
            Action<TalsavikCredentials> onSuccess,
            Action<TalsavikCredentials.Error> onError
        )
        {
            RequestCredentials(gpc, talsavikToken, onSuccess, onError);
        }

        static void RequestCredentials(
            GPlusCredentials gpc,
            string talsavikToken,
            Action<TalsavikCredentials> onSuccess,
            Action<TalsavikCredentials.Error> onError
        )
        {
            var _host = GameController.Instance.GameHost;
            // Expiry is two hours ahead in milliseconds, and expires_in gives the same span: 2 *
            // 3600 * 1000 = 7,200,000.
            long expires = TimeUtils.GetUnixTimestampMilliseconds(DateTime.Now.AddHours(2));
            string url = string.Format("{0}/api/google/login/token/{1}/{2}/", _host, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Device);
            BaseAuthentication.LogSecret( ":GPAUTH: Credentials url: ", url);
            Dictionary<string, string> postPayload = new Dictionary<string, string>() {
                { "id_token", gpc.IdToken },
                { "access_token", gpc.Token },
                { "token_type", "Bearer" },
                { "expires_in", (2 * 3600 * 1000).ToString() },
                { "expires_at", expires.ToString() },
                { "scope", gpc.Scope }
            };

            // Dictionary.Add throws if an extra parameter reuses one of the six payload keys.
            foreach (KeyValuePair<string, string> kvp in BaseAuthentication.ExtraParams.Dict)
            {
                postPayload.Add(kvp.Key, kvp.Value);
            }

            if (!string.IsNullOrEmpty(talsavikToken))
            {
                // Present only when linking to an existing session; the plain RequestCredentials
                // overload passes null and leaves it out.
                postPayload.Add("talsavikToken", talsavikToken);
            }

            // The timeout passed here is 60, twice the 30 used by the Facebook request.
            HTTPClient.Instance.SendForm(
                url,
                postPayload,
                (json) =>
                {
                    BaseAuthentication.LogSecret(":GPAUTH: Talsavik credentials json response: ", json);
                    TalsavikCredentials
                        .Parse(json)
                        .Match(
                            error => {
                                onError(error);
                            },
                            credentials => {
                                onSuccess(credentials);
                            }
                        );
                },
                (error) =>
                {
                    Debug.Log(":GPAUTH: Talsavik credentials error response: " + error);
                    // Logs the raw error, then wraps it with HTTPError so both callbacks share the
                    // TalsavikCredentials.Error type.
                    onError(TalsavikCredentials.Error.HTTPError(error));
                },
                60
            );
        }
    }
} 
