using System;
using UnityEngine;
using TaldaRio.Extensions;


namespace TaldaRio
{
    /**
     * HTTP connection to the talsavik server
     * Provides register/facebook/status/login/logout methods
     *
     * How to use:
     *
     * - Call Status to check status
     * - Call Register to create an account (call Status first!)
     * - Call Facebook to create or connect with a FB account (call Status first!)
     * - Call Login to log in and request rights (call Status first)
     *
     * @code
     * using TaldaRio;
     * using UnityEngine;
     *
     * public class TalsavikLoginController : MonoBehavior {
     *     void Login() {
     *        // Status
     *        TalsavikAuthentication.Status(
     *            () ==> { // onSuccess
     *                 // Register
     *                 TalsavikAuthentication.Register(
     *                    email, username, password, gender,
     *                    credentials => { // onSuccess
     *                        Debug.Log("Token: " + credentials.TalsavikToken)"
     *                    },
     *                    error => { // onError
     *                        Debug.LogError("Error: " + error.DebugText());
     *                    }
     *                 );
     *            },
     *            () ==> { // onError
     *                 Debug.Log("Error while trying to get connection status");
     *            }
     *        );
     *     }
     * }
     * @endcode
     */
    public static class TalsavikAuthentication
    {
        public static string GetSavedTalsavikToken()
        {
            return PlayerPrefs.GetString("talsavikToken", string.Empty);
        }

        public static bool HasSavedTalsavikToken()
        {
            return !string.IsNullOrEmpty(GetSavedTalsavikToken());
        }

        public static void DestroyToken()
        {
            PlayerPrefs.SetString("talsavikToken", string.Empty);
        }

        public static void Status(
            Action onSuccess,
            Action onError
        )
        {
            Status(
                _ => onSuccess(),
                _ => onError()
            );
        }

        /**
         * Get the "status" from the platform, return credentials if a valid talsavik token is go
         *
         * @param {Action<TalsavikCredentials>} onSuccess - called if credentials available
         * @param {Action<Error>} onError - called on error
         */
        public static void Status(
            Action<TalsavikCredentials> onSuccess,
            Action<TalsavikCredentials.Error> onError
        )
        {
            var _host = GameController.Instance.GameHost;
            string url = string.Format("{0}/api/platform/status/{1}/{2}", _host, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Device);
            url = BaseAuthentication.ExtraParams.AddToUrl(url);
            string talsavikToken = GetSavedTalsavikToken();
            if (!string.IsNullOrEmpty(talsavikToken))
            {
                url = url + "&talsavikToken=" + talsavikToken;
            }

            BaseAuthentication.LogSecret(":PSAUTH: Status credentials url: ", url);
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
                    onError(TalsavikCredentials.Error.HTTPError(error));
                },
                30
            );
        }

        /**
         * Register a new account (not to be confused with devices)
         *
         * @param {string} email - can't be empty
         * @param {string} username - can't be empty
         * @param {string} password - can't be empty
         * @param {string} gender - is "male" or "female"
         * @param {Action<TalsavikCredentials>} onSuccess - called if the account was successfully created
         * @param {Action<TalsavikCredentials.Error>} onError - called on error
         */
        public static void Register(
            string email,
            string username,
            string password,
            string gender,
            Action<TalsavikCredentials> onSuccess,
            Action<TalsavikCredentials.Error> onError
        )
        {
            var _host = GameController.Instance.GameHost;
            string url = string.Format(
                "{0}/api/platform/register/{1}/{2}?email={3}&username={4}&password={5}&gender={6}",
                _host, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Device,
                Uri.EscapeDataString(email), Uri.EscapeDataString(username), Uri.EscapeDataString(password), Uri.EscapeDataString(gender)
            );
            url = BaseAuthentication.ExtraParams.AddToUrl(url);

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
                                    Save(credentials, email, password);
                                    onSuccess(credentials);
                                }
                            );
                },
                error => {
                    onError(TalsavikCredentials.Error.HTTPError(error));
                },
                30
            );
        }

        public static bool Login(
            Action<TalsavikCredentials> onSuccess,
            Action<TalsavikCredentials.Error> onError
        )
        {
            string email, password;
            LoadSaves(out email, out password);
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
            {
                Login(email, password, onSuccess, onError);
                return true;
            }
            return false;
        }

        /**
         * @param {string} email - the account email, can't be empty
         * @param {string} password - the account password, can't be empty
         * @param {Action<TalsavikCredentials>} onSuccess - called if the login was successful
         * @param {Action<TalsavikCredentials.Error>} onError - called on error
         */
        public static void Login(
            string email,
            string password,
            Action<TalsavikCredentials> onSuccess,
            Action<TalsavikCredentials.Error> onError
        )
        {
            var _host = GameController.Instance.GameHost;
            string url = string.Format(
                "{0}/api/platform/login/{1}/{2}?email={3}&password={4}",
                _host, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Device, Uri.EscapeDataString(email), Uri.EscapeDataString(password)
            );
            url = BaseAuthentication.ExtraParams.AddToUrl(url);
            BaseAuthentication.LogSecret( ":PSAUTH: Login credentials url: ", url);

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
                                    Save(credentials, email, password);
                                    onSuccess(credentials);
                                }
                            );
                },
                error => {
                    onError(TalsavikCredentials.Error.HTTPError(error));
                },
                30
            );
        }

        /**
         * @param {Action} onSuccess - called if the logout was successful
         * @param {Action<TalsavikCredentials.Error>} onError when there's an error
         */
        public static void Logout(
            Action onSuccess,
            Action<TalsavikCredentials.Error> onError
        )
        {
            var _host = GameController.Instance.GameHost;
            string url = string.Format("{0}/api/platform/logout", _host);
            if (HasSavedTalsavikToken())
            {
                url = url + "?talsavikToken=" + GetSavedTalsavikToken();
            }

            BaseAuthentication.LogSecret( ":PSAUTH: Logout url: ", url);
            ClearSaves();

            HTTPClient.GetInstance().Get(
                url,
                json => {
                    TalsavikCredentials
                        .GetError(json)
                        .Match(
                            () => {
                                onSuccess();
                            },
                            error => {
                                onError(error);
                            }
                        );
                },
                error => {
                    onError(TalsavikCredentials.Error.HTTPError(error));
                },
                30
            );
        }

        /**
         * @param {string} email - the account email to recover, can't be empty
         * @param {Action} onSuccess - called if the recovery was successful
         * @param {Action<TalsavikCredentials.Error>} onError - when there's an error
         */
        public static void Recover(
            string email,
            Action onSuccess,
            Action<TalsavikCredentials.Error> onError
        )
        {
            var _host = GameController.Instance.GameHost;
            string url = string.Format(
                "{0}/api/platform/recover/{1}/{2}?email={3}",
                _host, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Device, Uri.EscapeDataString(email)
            );
            BaseAuthentication.LogSecret( ":PSAUTH: Recovery url: ", url);

            HTTPClient.GetInstance().Get(
                url,
                json => {
                    TalsavikCredentials
                        .GetError(json)
                        .Match(
                            () => {
                                onSuccess();
                            },
                            error => {
                                onError(error);
                            }
                        );
                },
                error => {
                    onError(TalsavikCredentials.Error.HTTPError(error));
                },
                30
            );
        }

        static void LoadSaves(out string email, out string password)
        {
            email = PlayerPrefs.GetString("PlayerEmail", string.Empty);
            password = PlayerPrefs.GetString("PlayerPassword", string.Empty);
        }

        static void Save(TalsavikCredentials credentials, string email, string password)
        {
            PlayerPrefs.SetString("PlayerEmail", email);
            // The password is not kept on the device; the saved token logs in again.
            PlayerPrefs.DeleteKey("PlayerPassword");
            PlayerPrefs.SetString("talsavikToken", credentials != null ? credentials.TalsavikToken : string.Empty);
        }

        static void ClearSaves()
        {
            Save(null, string.Empty, string.Empty);
        }
    }
}
