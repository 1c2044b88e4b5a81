namespace TaldaRio
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using TaldaRio.Extensions;
    using UnityEngine;
    using Object = UnityEngine.Object;

    public class HTTPClient : PersistentSingleton<HTTPClient, HideInHierarchy>
    {
        /// <summary>
        /// Keeps the callbacks of a tracked request together with its deadline. Timeout is an
        /// absolute Time.time value, or -1 when the request never times out.
        /// </summary>
        private struct RequestData
        {
            public readonly RequestSuccess OnSuccess;
            public readonly RequestError OnError;

            public float Timeout;
            public WWW Request;
            public string URL;

            public RequestData(WWW request, string url, float timeout, RequestSuccess onSuccess, RequestError onError)
            {
                OnSuccess = onSuccess;
                OnError = onError;
                Timeout = timeout;
                Request = request;
                URL = url;
            }
        }

        /// <summary>
        /// Static and keyed by the WWW itself. Removing an entry successfully is what gives a
        /// caller the right to report that request and dispose it, so each request is reported at
        /// most once by the sweep or by its coroutine.
        /// </summary>
        static Dictionary<WWW, RequestData> activeRequests = new Dictionary<WWW, RequestData>();

        public const float MIN_TIMEOUT = 1f;

        public const float NORMAL_RATE = 10f;
        public const float RETRY_RATE = 2f;

        public delegate void RequestError(string error);
        public delegate void RequestSuccess(string text);
        public delegate void RequestSuccessBundle(AssetBundle bundle);
        public delegate void RequestUpdate(float progress);
        public delegate void OnConnectionChangedDelegate(bool connected);
        public event OnConnectionChangedDelegate OnConnectionChanged;

        /// <summary>
        /// Seconds to wait between connection checks, taken from NORMAL_RATE (10).
        /// </summary>
        public readonly float ConnectionCheckerRate = NORMAL_RATE;
        /// <summary>
        /// Seconds a single ping may run before it counts as a failure, taken from RETRY_RATE (2).
        /// </summary>
        public readonly float ConnectionCheckerTimeout = RETRY_RATE;
        public readonly string ConnectionCheckerTarget = "8.8.8.8"; //Google

        public const string ERROR_TIMEOUT = "ERROR_TIME_OUT";
        public const string ERROR_FORCED = "ERROR_FORCED";

        /// <summary>
        /// When set, each request is still built and registered, then thrown out through the catch
        /// path, so callers get ERROR_FORCED through onError.
        /// </summary>
        public bool ForceConnectionError;
        public bool IsConnected { get; private set; }

        protected override void OnAwake()
        {
            base.OnAwake();
            // Connection state starts out as true, so the first change event can only report a
            // loss.
            IsConnected = true;
            // Runs the timeout sweep every MIN_TIMEOUT second, starting one second after awake. A
            // request can therefore outlive its deadline by up to about a second.
            InvokeRepeating("CheckTimeOut", MIN_TIMEOUT, MIN_TIMEOUT);
        }

        /// <summary>
        /// Collects every expired entry first and removes them afterwards, because the dictionary
        /// cannot be changed while it is being enumerated.
        /// </summary>
        void CheckTimeOut()
        {
            lock (activeRequests)
            {
                var toRemove = new List<RequestData>();
                foreach (var timeout in activeRequests)
                {
                    var timeOut = timeout.Value.Timeout;
                    // Entries whose deadline is -1 have no timeout and are skipped.
                    if (timeOut > 0f && Time.time > timeout.Value.Timeout)
                        toRemove.Add(timeout.Value);
                }
                foreach (var request in toRemove)
                {
                    // A failed Remove means WaitForRequest already took the entry, so the WWW is
                    // not disposed a second time here.
                    if (activeRequests.Remove(request.Request))
                    {
                        DisposeSafe(request.Request);
                    }

                    if (request.OnError != null)
                        request.OnError(ERROR_TIMEOUT);
                }
            }
        }

        public WWW Get(string url, RequestSuccess onSuccess, RequestError onError, float timeout = 30)
        {
            return Get(url, null, onSuccess, onError, timeout);
        }

        /// <summary>
        /// urlParams are merged into the URL by BuildURL before the WWW is created. onError is
        /// invoked without a null check on the failure path, so callers must pass one.
        /// </summary>
        public WWW Get(string url, Dictionary<string, string> urlParams, RequestSuccess onSuccess, RequestError onError, float timeout = 30, Dictionary<string, string> headers = null)
        {
            WWW www = null;
            try
            {
                url = url.BuildURL(urlParams);
                www = new WWW(url, null, headers);
                lock (activeRequests)
                    activeRequests.Add(www, new RequestData(www, url, timeout > 0f ? Time.time + Mathf.Max(MIN_TIMEOUT, timeout) : -1, onSuccess, onError));

                if (ForceConnectionError)
                {
                    throw new Exception(ERROR_FORCED);
                }

                StartCoroutine(WaitForRequest(www, onSuccess, onError));
                return www;
            }
            catch (Exception e)
            {
                // Removes and disposes only if the request got as far as being registered, for
                // example on the forced-error path.
                lock (activeRequests)
                {
                    if (activeRequests.Remove(www))
                        Instance.DisposeSafe(www);
                }
                
                Debug.LogError(string.Format("Failed to execute GET request {0} due to error: {1}", url, e));
                // The exception text, not just its message, is passed on, so ERROR_FORCED arrives
                // inside a longer string.
                onError(e.ToString());
                return null;
            }
        }

        public WWW Post(string url, RequestSuccess onSuccess, RequestError onError, string data, Dictionary<string, string> headers, Dictionary<string, string> extraParams = null, float timeout = 60)
        {
            // Text bodies are sent as their UTF-8 bytes.
            return Post(url, onSuccess, onError, Encoding.UTF8.GetBytes(data), headers, extraParams, timeout);
        }

        public WWW Post(string url, RequestSuccess onSuccess, RequestError onError, byte[] data, Dictionary<string, string> headers, Dictionary<string, string> extraParams = null, float timeout = 60)
        {
            WWW www = null;
            try
            {
                url = url.BuildURL(extraParams);
                www = new WWW(url, data, headers);
                lock (activeRequests)
                    activeRequests.Add(www, new RequestData(www, url, timeout > 0f ? Time.time + Mathf.Max(MIN_TIMEOUT, timeout) : -1, onSuccess, onError));

                if (ForceConnectionError)
                {
                    throw new Exception(ERROR_FORCED);
                }

                StartCoroutine(WaitForRequest(www, onSuccess, onError));
                return www;
            }
            catch (Exception e)
            {
                lock (activeRequests)
                {
                    if (activeRequests.Remove(www))
                        Instance.DisposeSafe(www);
                }
                Debug.LogError(string.Format("Failed to execute POST request {0} due to error: {1}", url, e));
                onError(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Every pair in formData becomes a form field, so formData must not be null. Both
        /// callbacks are optional here and are checked before use.
        /// </summary>
        public WWW SendForm(string url, Dictionary<string, string> formData, RequestSuccess onSuccess = null, RequestError onError = null, float timeout = 60)
        {
            WWW www = null;
            try
            {
                var form = new WWWForm();
                foreach (var data in formData)
                {
                    form.AddField(data.Key, data.Value);
                }
                url = url.BuildURL(null);
                www = new WWW(url, form);
                lock (activeRequests)
                    activeRequests.Add(www, new RequestData(www, url, timeout > 0f ? Time.time + Mathf.Max(MIN_TIMEOUT, timeout) : -1, onSuccess, onError));

                if (ForceConnectionError)
                {
                    throw new Exception(ERROR_FORCED);
                }

                StartCoroutine(WaitForRequest(www, onSuccess, onError));
                return www;
            }
            catch (Exception e)
            {
                lock (activeRequests)
                {
                    if (activeRequests.Remove(www))
                        Instance.DisposeSafe(www);
                }
                Debug.LogError(string.Format("Failed to execute GET request: {0}", e));
                if (onError != null)
                    onError(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Bundles are not stored in activeRequests, so they have no deadline. They end only when
        /// WaitForBundle sees the download finish, and it disposes them then.
        /// </summary>
        public WWW DownloadAssetBundle(string url, int version, Dictionary<string, string> urlParams = null, RequestSuccessBundle onSuccess = null, RequestError onError = null, RequestUpdate onUpdate = null)
        {
            WWW www = null;
            try
            {
                // Only remote URLs get the bundle_version parameter, added to a copy so the
                // caller's urlParams stay as they were.
                if (!url.Contains("file://"))
                {
                    urlParams = urlParams == null ? new Dictionary<string,string>() : new Dictionary<string,string>(urlParams);
                    // Example: version 3 adds bundle_version=3 to the query, so a new version gets
                    // a new URL.
                    urlParams.Add("bundle_version", version.ToString());
                    url = url.BuildURL(urlParams);
                }
                else
                {
                    url = url.BuildURL(null);
                }

                // Unity keeps bundles cached by version, so a cached copy with a matching version
                // is loaded instead of downloaded again.
                www = WWW.LoadFromCacheOrDownload(url, version);

                if (ForceConnectionError)
                {
                    throw new Exception(ERROR_FORCED);
                }

                StartCoroutine(WaitForBundle(www, url, version, onSuccess, onError, onUpdate));
                return www;
            }
            catch (Exception e)
            {
                // Disposal here goes straight to DisposeSafe, because no map entry exists to
                // remove.
                Instance.DisposeSafe(www);
                Debug.LogError(string.Format("Failed to execute DownloadAssetBundle request {0} (version {1}) due to error: {2}", url, version, e));
                if (onError != null)
                    onError(e.ToString());
                return null;
            }
        }

        static IEnumerator WaitForBundle(WWW www, string bundleName, int version, RequestSuccessBundle onSuccess = null, RequestError onError = null, RequestUpdate onUpdate = null)
        {
            try
            {
                // Reports progress once per frame until the download is done, then always sends
                // 1.0, so the final update arrives even for an error.
                while (!www.isDone)
                {
                    if (onUpdate != null && www.progress >= 0.0f)
                    {
                        onUpdate(www.progress);
                    }
                    yield return null;
                }
                if (onUpdate != null)
                    onUpdate(1.0f);
                // A successful download without onSuccess reports nothing.
                if (www.error == null)
                {
                    if (onSuccess != null)
                        onSuccess(www.assetBundle);
                }
                else if (onError != null)
                {
                    Debug.Log("HTTPClient: Request failed. url='" + www.url + "' text='" + www.text + "'");
                    onError(www.error);
                }
            }
            finally
            {
                // Runs when the coroutine ends, so the WWW is disposed whether the download
                // succeeded or failed.
                PersistentSingleton<HTTPClient, HideInHierarchy>.Instance.DisposeSafe(www);
            }
        }

        static IEnumerator WaitForRequest(WWW www, RequestSuccess onSuccess = null, RequestError onError = null)
        {
            // Yielding the WWW suspends the coroutine until the request completes.
            yield return www;
            lock (activeRequests)
            {
                // Only acts if the timeout sweep has not already taken the entry. A timed-out
                // request that finishes later gets no second callback.
                if (activeRequests.Remove(www))
                {
                    if (www.error == null)
                    {
                        if (onSuccess != null)
                            onSuccess(www.text);
                    }
                    else if (onError != null)
                    {
                        Debug.LogWarning(":HTTPClient: Request failed. url='" + www.url + "' text='" + www.text + "'");
                        onError(www.error);
                    }

                    PersistentSingleton<HTTPClient, HideInHierarchy>.Instance.DisposeSafe(www);
                }
            }
        }

        /// <summary>
        /// Swallows any exception thrown by Dispose, so one disposal problem cannot interrupt the
        /// callbacks around it.
        /// </summary>
        void DisposeSafe(WWW www)
        {
            try
            {
                www.Dispose();
            }
            catch { }
        }

        [Obsolete("See GameClient.LastPingPongTime and TalsavikConnection.HintConnectionLost")]
        void StartConnectionChecker()
        {
            // Starts nothing when the interval is not positive, or when there is neither a timeout
            // nor a target.
            if (ConnectionCheckerRate <= 0 || (ConnectionCheckerTimeout <= 0 && string.IsNullOrEmpty(ConnectionCheckerTarget)))
            {
                Debug.Log(":HTTP: Could not start connection checker");
                return;
            }

            CheckConnectionState(delegate(bool isConnected)
            {
                // OnConnectionChanged fires only on a real change, not once per check.
                if (IsConnected != isConnected)
                {
                    IsConnected = isConnected;
                    if (OnConnectionChanged != null)
                        OnConnectionChanged(isConnected);
                }

                // Schedules itself again after ConnectionCheckerRate seconds, unless the singleton
                // has died in the meantime.
                this.WaitForSecondAndExec(ConnectionCheckerRate,
                    delegate (object[] _)
                    {
                        if (!PersistentSingleton<HTTPClient, HideInHierarchy>.IsDead)
                            StartConnectionChecker();
                    });
            }
            );
        }

        public void CheckConnectionState(Action<bool> onFinished = null)
        {
            // Wraps onFinished so that the final result is also logged.
            onFinished = onFinished.Defaulting().Precompose(ok => Debug.Log(":HTTP: Check result: " + ok));
            var consistency = 0;
            bool? wasConnected = null;

            // Runs up to five pings. The lambda returns false once two pings in a row agree, which
            // ends the sampling early. Example: true, false, false gives consistency values 1, 1,
            // 2 and stops after the third ping.
            Cont.Run(Cont.MapCont<Unit>(Cont.For(0, 5, i =>
                Cont.MapCont<bool, bool>(DoPingSomebody, isConnected =>
                {
                    if (wasConnected != null && isConnected != wasConnected)
                        consistency = 0;
                    consistency++;
                    Debug.Log(string.Format(":HTTP: Check #{0} was:{1} is:{2} consistency:{3}", i, wasConnected, isConnected, consistency));

                    wasConnected = isConnected;
                    return consistency < 2;
                })),
                _ => onFinished(wasConnected.Value)));
        }

        void DoPingSomebody(Action<bool> onFinished)
        {
            StartCoroutine(PingSomebody(onFinished));
        }

        IEnumerator PingSomebody(Action<bool> onFinished)
        {
            // Polls the ping once per frame, measuring elapsed game time from startTime against
            // ConnectionCheckerTimeout.
            var ping = new Ping(ConnectionCheckerTarget);
            var startTime = Time.time;

            while (!ping.isDone)
            {
                if (Time.time - startTime > ConnectionCheckerTimeout)
                {
                    // Stops waiting after ConnectionCheckerTimeout seconds and reports false, so a
                    // slow reply counts as disconnected.
                    onFinished(false);
                    yield break;
                }

                yield return null;
            }

            onFinished(true);
        }


    }
}
