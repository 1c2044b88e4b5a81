/*
 * Wraps the Facebook SDK controller in callback steps that lead to server credentials.
 * WithAccessToken calls WithLoggedInAccount, which calls WithInitializedSDK, so the SDK is
 * initialized, then logged in, then asked for a token. The caller passes that token to
 * RequestCredentials, or to MatchFacebookAccount to link an existing session token, which sends a
 * GET request and parses the reply. Every step reads the static FacebookController flags
 * IsInitialized and IsLoggedIn and its AccessToken, not values passed between calls.
 */
using UnityEngine;
using System;


/**
 * Facebook utils & login.
 */
namespace TaldaRio
{
    public static class FacebookAuthentication
    {
        /// <summary>
        /// Rejects null, an empty string, and the literal placeholder the SDK can hand back instead
        /// of a token.
        /// </summary>
        static bool CheckToken(string token)
        {
            return !string.IsNullOrEmpty(token) &&
                token != "NOT_USED_ON_IOS_FACEBOOK"; // https://developers.facebook.com/support/bugs/2105390199729320/
        }

        /// <summary>
        /// All three must hold. The token check runs last, so AccessToken is read only once the SDK
        /// reports a logged-in session.
        /// </summary>
        public static bool IsFacebookReady()
        {
            return
                FacebookController.IsInitialized &&
                FacebookController.IsLoggedIn &&
                CheckToken(FacebookController.AccessToken);
        }

        /// <summary>
        /// When the SDK is not ready, no Logout call is made at all.
        /// </summary>
        public static void DestroyToken()
        {
            if (IsFacebookReady())
            {
                GameController.Instance.FBController.Logout();
            }
        }

        /// <summary>
        /// Runs the callback synchronously when the SDK is already initialized; otherwise it runs
        /// later from Init's completion.
        /// </summary>
        public static void WithInitializedSDK(Action<bool> callback)
        {
            if (FacebookController.IsInitialized)
            {
                callback(true);
                return;
            }

            Debug.Log(":FBAUTH: Initializing facebook");
            GameController.Instance.FBController.Init(() =>
            {
                // The Init callback carries no status, so success is decided by reading
                // IsInitialized again.
                if (FacebookController.IsInitialized)
                {
                    callback(true);
                }
                else
                {
                    Debug.Log(":FBAUTH: Error initializing the facebook SDK");
                    callback(false);
                }
            }, GameController.Instance.FacebookAppId);
        }

        /// <summary>
        /// firstTry allows exactly one automatic retry of the login prompt; the recursive call
        /// passes false.
        /// </summary>
        static void WithLoggedInAccount(Action onSuccess, Action<string> onError, bool firstTry = true)
        {
            WithInitializedSDK((ok) =>
            {
                if (!ok)
                {
                    onError("Error initializing the facebook SDK");
                    return;
                }

                // An existing session skips the login prompt entirely.
                if (FacebookController.IsLoggedIn)
                {
                    onSuccess();
                    return;
                }

                Debug.Log(":FBAUTH: Logging into facebook");
                // The requested permissions come from project settings, not from the caller.
                string permissions = BaseSettings<ProjectSettings>.GetInstance().FacebookSettings.Permissions;
                GameController.Instance.FBController.Login(permissions, (response) =>
                {
                    Debug.Log(":FBAUTH: Facebook login response: " + response.Text + " error: " + response.Error);

                    // Three outcomes. A login succeeds. A first failure with no error text is
                    // retried once on the main thread. Anything else goes to onError.
                    if (FacebookController.IsLoggedIn)
                    {
                        onSuccess();
                    }
                    else if (firstTry && string.IsNullOrEmpty(response.Error))
                    {
                        // Ignore error and try one more time
                        // https://goo.gl/xZFlop
                        TaskRunner.QueueOnMainThread(() => WithLoggedInAccount(onSuccess, onError, false));
                    }
                    else
                    {
                        // On the second attempt an empty error still ends here, so onError can
                        // receive null or an empty message.
                        onError(response.Error);
                    }
                });
            });
        }

        /**
         * Get the facebook access token
         * 
         * @param {Action<string>} onSuccess - called if we manage to fetch the token
         * @param {Action<string>} onError - called if there's some error
         * 
         * NOTE: You will need to make sure the token isn't null because FB can trow unexpected errors
         * see: https://developers.facebook.com/support/bugs/2105390199729320/
         * 
         * @code
         * FacebookAuthentication.WithAccessToken(
         *     (token) => Debug.Log("Token: " + token),
         *     (message) => Debug.LogError("Error getting token: " + message)
         * );
         */
        public static void WithAccessToken(
            Action<string> onSuccess,
            Action<string> onError
        )
        {
            // Login failures and an empty token both reach the same onError, so callers handle one
            // error path.
            WithLoggedInAccount(
                () => {
                    string token = FacebookController.AccessToken;
                    if (!string.IsNullOrEmpty(token))
                    {
                        Debug.Log(":FBAUTH: Facebook token ready");
                        onSuccess(token);
                    }
                    else
                    {
                        // Logout the user without going to FB servers, FB SDK WON'T CATCH IT
                        // We might end up with a invalid/obsolete Access token
                        // Instead of handling the error, we logout the user
                        // NOTE: https://developers.facebook.com/support/bugs/2105390199729320/
                        GameController.Instance.FBController.Logout();
                        // The message is fixed, so callers cannot tell this case apart from a
                        // login failure except by its text.
                        onError("Facebook access token is null or empty, logging out");
                    }
                },
                onError
            );
        }

        /// <summary>
        /// Public entry without a session token, so the request only asks for credentials.
        /// </summary>
        public static void RequestCredentials(
            string token,
            Action<TalsavikCredentials> onSuccess,
            Action<TalsavikCredentials.Error> onError
        )
        {
            RequestCredentials(token, null, onSuccess, onError);
        }

        /// <summary>
        /// Same request with talsavikToken added, so the server links the Facebook account to that
        /// session.
        /// </summary>
        public static void MatchFacebookAccount(
            string token,
            string talsavikToken,
            Action<TalsavikCredentials> onSuccess,
            Action<TalsavikCredentials.Error> onError
        )
        {
            RequestCredentials(token, talsavikToken, onSuccess, onError);
        }

        static void RequestCredentials(
            string token,
            string talsavikToken,
            Action<TalsavikCredentials> onSuccess,
            Action<TalsavikCredentials.Error> onError
        )
        {
            // The token and expiry are path segments, and appId starts the query string.
            string _host = GameController.Instance.GameHost;
            double expires = TimeUtils.GetUnixTimestampSeconds(FacebookController.AccessTokenExpiresAt.AddYears(4000));
            string url = string.Format(
                "{0}/facebook/game/token/{1}/{2}/?appId={3}", _host, token, expires, FacebookController.AppId
            );
            url = BaseAuthentication.ExtraParams.AddToUrl(url);
            if (!string.IsNullOrEmpty(talsavikToken))
            {
                // The separator is '&' because the URL already holds '?appId='.
                url = url + "&talsavikToken=" + talsavikToken;
            }

            // Logged through LogSecret because the URL carries the access token.
            BaseAuthentication.LogSecret(":FBAUTH: Credentials url: ", url);
            // Parse yields either an error or credentials, and Match sends each to its own
            // callback.
            HTTPClient.GetInstance().Get(
                url,
                json => {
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
                error => {
                    // Transport failures are wrapped by HTTPError, so both callbacks share the
                    // TalsavikCredentials.Error type.
                    onError(TalsavikCredentials.Error.HTTPError(error));
                },
                30
            );
        }
    }
}
