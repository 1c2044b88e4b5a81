// Stand-in for the Unity engine: WWW, WWWForm, Ping and AssetBundle. WWW makes real HTTP requests with HttpClient
// (asynchronously; isDone is polled by the game's code and coroutines).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        readonly string requestUrl;
        volatile bool finished;
        byte[] body = new byte[0];
        string errorText;
        Dictionary<string, string> headers = new Dictionary<string, string>();
        AssetBundle bundle;
        bool disposed;

        public WWW(string url) : this(url, (byte[])null, null)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            requestUrl = url;
            System.Threading.Interlocked.Increment(ref StandInEngine.PendingRealWork);
            Task.Run(() => Send(url, postData, headers));
        }

        async Task Send(string url, byte[] postData, Dictionary<string, string> requestHeaders)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (requestHeaders != null)
                {
                    foreach (KeyValuePair<string, string> h in requestHeaders)
                    {
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    Dictionary<string, string> received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    received["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                    {
                        received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
                    {
                        received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    }
                    headers = received;
                    if (!response.IsSuccessStatusCode)
                    {
                        errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                Exception inner = e.InnerException ?? e;
                errorText = inner.Message;
            }
            finally
            {
                finished = true;
                System.Threading.Interlocked.Decrement(ref StandInEngine.PendingRealWork);
            }
        }

        public override bool keepWaiting
        {
            get { return !finished; }
        }

        public bool isDone
        {
            get { return finished; }
        }

        public float progress
        {
            // Progress jumps from 0 to 1 when the request ends in this stub, while Unity reports
            // fractional progress during the transfer.
            get { return finished ? 1f : 0f; }
        }

        public float uploadProgress
        {
            get { return finished ? 1f : 0f; }
        }

        public string url
        {
            get { return requestUrl; }
        }

        public string error
        {
            get { return finished ? errorText : null; }
        }

        public byte[] bytes
        {
            get { return finished ? body : new byte[0]; }
        }

        public int bytesDownloaded
        {
            get { return bytes.Length; }
        }

        public string text
        {
            get { return finished ? Encoding.UTF8.GetString(body) : string.Empty; }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return finished ? headers : new Dictionary<string, string>(); }
        }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        // The downloaded bytes as a bundle (no real bundle format: the bundle keeps the bytes).
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && finished && errorText == null)
                {
                    bundle = AssetBundle.CreateFromMemoryImmediate(body);
                }
                return bundle;
            }
        }

        public void Dispose()
        {
            // Only a flag is set here: the request keeps running and its results stay readable
            // after Dispose.
            disposed = true;
        }

        public static string EscapeURL(string s)
        {
            return EscapeURL(s, Encoding.UTF8);
        }

        // Form encoding as Unity does it: spaces become '+'.
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            // The encoding argument e is ignored here, because Uri.EscapeDataString always encodes
            // as UTF-8; Unity uses the given encoding.
            return Uri.EscapeDataString(s).Replace("%20", "+");
        }

        public static string UnEscapeURL(string s)
        {
            return s == null ? null : Uri.UnescapeDataString(s.Replace("+", " "));
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            // Version and crc are ignored, so every call downloads again; Unity caches bundles by
            // version and checks the crc.
            return new WWW(url);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            return new WWW(url);
        }
    }

    public partial class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            // The bytes become a Base64 text field in a url-encoded form here, while Unity
            // switches the form to multipart/form-data and sends them raw.
            AddField(fieldName, Convert.ToBase64String(contents ?? new byte[0]));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in fields)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append('&');
                    }
                    sb.Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }

    public sealed partial class Ping
    {
        readonly string address;

        public Ping(string address)
        {
            this.address = address;
        }

        // No network probe: the answer is at once, a round trip of 0 ms.
        public bool isDone
        {
            get { return true; }
        }

        public int time
        {
            get { return 0; }
        }

        public string ip
        {
            get { return address; }
        }

        public void DestroyPing()
        {
        }
    }

    public partial class AssetBundle : Object
    {
        internal byte[] data;
        Object main;

        internal static AssetBundle CreateFromMemoryImmediate(byte[] binary)
        {
            AssetBundle b = new AssetBundle();
            b.data = binary;
            return b;
        }

        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            request.bundle = CreateFromMemoryImmediate(binary);
            request.done = true;
            return request;
        }

        // No bundle format is read: a bundle's assets are placeholders like Resources' prefabs.
        public Object mainAsset
        {
            get
            {
                if (ReferenceEquals(main, null))
                {
                    main = GameObject.MakePlaceholder(name, null, true);
                }
                return main;
            }
        }

        public Object Load(string name)
        {
            return Load(name, typeof(Object));
        }

        public Object Load(string name, Type type)
        {
            if (type == typeof(TextAsset))
            {
                return null;
            }
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return GameObject.MakePlaceholder(name, null, true);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return GameObject.MakePlaceholder(name, null, true).GetComponent(type);
            }
            return null;
        }

        public Object[] LoadAll()
        {
            // Always empty in this stub, where Unity returns the bundle's assets.
            return new Object[0];
        }

        public Object[] LoadAll(Type type)
        {
            return new Object[0];
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            isDestroyed = true;
        }
    }

    public partial class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle bundle;

        public AssetBundle assetBundle
        {
            get { return bundle; }
        }
    }
}
