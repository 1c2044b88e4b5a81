// Stand-in for the Facebook SDK for Unity (FB, FBResult, Facebook.FacebookDelegate, InitDelegate, HideUnityDelegate,
// HttpMethod). Init succeeds; nobody is logged in until Login, which answers with a token. Graph requests answer with the
// file <DataFolder>/facebook/<path>.json of the run (path without its query, each character other than a letter, digit,
// '.', '-' or '_' made '_', e.g. "v2.0_me_invitable_friends.json"), {"data":[]} where there is none, and me/permissions
// where there is none with the scopes granted by the logins, as granted. A login grants the scopes it asks for and reads its
// user id and token from <DataFolder>/facebook/login.json ({"user_id": ..., "access_token": ...}) where there is one.
// Dialogs (app requests, feed) answer with a plain success; FB.AppRequests keeps the recipients of each app request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Facebook
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate(FBResult result);

    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }
}

public class FBResult
{
    public FBResult(string text, string error = null)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }

    public string Error { get; private set; }
}

public static class FB
{
    private const string DefaultUserId = "100000000000001";
    private const string DefaultAccessToken = "standin-facebook-access-token";

    private static int requestCount;

    // The run's data folder (set by the host or a test); null means no files, so every request gets the empty answer.
    public static string DataFolder;

    // The recipients of each app request (invitation) since the last Reset.
    public static readonly List<string[]> AppRequests = new List<string[]>();

    // The scopes granted by the logins since the last Reset.
    private static readonly List<string> grantedScopes = new List<string>();

    public static bool IsInitialized { get; private set; }

    public static bool IsLoggedIn { get; private set; }

    public static string AppId { get; private set; }

    public static string UserId { get; private set; }

    public static string AccessToken { get; private set; }

    public static DateTime AccessTokenExpiresAt { get; private set; }

    /// <summary>A fresh device: not initialized, nobody logged in (the host calls it at each start).</summary>
    public static void Reset()
    {
        IsInitialized = false;
        IsLoggedIn = false;
        AppId = null;
        UserId = null;
        AccessToken = null;
        AppRequests.Clear();
        grantedScopes.Clear();
    }

    public static void Init(Facebook.InitDelegate onInitComplete, string appId = null, bool cookie = true, bool logging = true,
        bool status = true, bool xfbml = false, bool frictionlessRequests = true, Facebook.HideUnityDelegate onHideUnity = null,
        string authResponse = null)
    {
        AppId = appId;
        IsInitialized = true;
        if (onInitComplete != null)
        {
            onInitComplete();
        }
    }

    public static void Login(string scope = "", Facebook.FacebookDelegate callback = null)
    {
        string userId = DefaultUserId;
        string token = DefaultAccessToken;
        string login = ReadDataFile("login");
        if (login != null)
        {
            Dictionary<string, object> values = Facebook.MiniJSON.Json.Deserialize(login) as Dictionary<string, object>;
            if (values != null)
            {
                if (values.ContainsKey("user_id") && values["user_id"] != null)
                {
                    userId = values["user_id"].ToString();
                }
                if (values.ContainsKey("access_token") && values["access_token"] != null)
                {
                    token = values["access_token"].ToString();
                }
            }
        }
        UserId = userId;
        AccessToken = token;
        AccessTokenExpiresAt = DateTime.UtcNow.AddDays(60);
        IsLoggedIn = true;
        foreach (string granted in (scope ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (!grantedScopes.Contains(granted))
            {
                grantedScopes.Add(granted);
            }
        }
        Answer(callback, Facebook.MiniJSON.Json.Serialize(new Dictionary<string, object>
        {
            { "is_logged_in", true },
            { "user_id", UserId },
            { "access_token", AccessToken },
            { "granted_scopes", scope ?? string.Empty }
        }));
    }

    public static void Logout()
    {
        IsLoggedIn = false;
        UserId = null;
        AccessToken = null;
        AccessTokenExpiresAt = DateTime.MinValue;
    }

    public static void GetDeepLink(Facebook.FacebookDelegate callback)
    {
        // The app was not started from a link.
        Answer(callback, string.Empty);
    }

    public static void API(string query, Facebook.HttpMethod method, Facebook.FacebookDelegate callback = null,
        Dictionary<string, string> formData = null)
    {
        string path = SanitizePath(query);
        string text = ReadDataFile(path);
        if (text == null && IsLoggedIn && path.EndsWith("me_permissions"))
        {
            List<object> permissions = new List<object>();
            foreach (string granted in grantedScopes)
            {
                permissions.Add(new Dictionary<string, object> { { "permission", granted }, { "status", "granted" } });
            }
            text = Facebook.MiniJSON.Json.Serialize(new Dictionary<string, object> { { "data", permissions } });
        }
        Answer(callback, text ?? "{\"data\":[]}");
    }

    public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null,
        int? maxRecipients = null, string data = "", string title = "", Facebook.FacebookDelegate callback = null)
    {
        List<object> recipients = new List<object>();
        if (to != null)
        {
            recipients.AddRange(to);
        }
        AppRequests.Add(to ?? new string[0]);
        Answer(callback, Facebook.MiniJSON.Json.Serialize(new Dictionary<string, object>
        {
            { "request", NextId() },
            { "to", recipients }
        }));
    }

    public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "",
        string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "",
        string actionLink = "", string reference = "", Dictionary<string, string[]> properties = null,
        Facebook.FacebookDelegate callback = null)
    {
        Answer(callback, Facebook.MiniJSON.Json.Serialize(new Dictionary<string, object> { { "id", NextId() } }));
    }

    private static void Answer(Facebook.FacebookDelegate callback, string text)
    {
        if (callback != null)
        {
            callback(new FBResult(text));
        }
    }

    private static string NextId()
    {
        requestCount++;
        return (UserId ?? DefaultUserId) + "_" + requestCount;
    }

    private static string SanitizePath(string query)
    {
        string path = query ?? string.Empty;
        int queryStart = path.IndexOf('?');
        if (queryStart >= 0)
        {
            path = path.Substring(0, queryStart);
        }
        path = path.Trim('/');
        StringBuilder builder = new StringBuilder(path.Length);
        foreach (char c in path)
        {
            builder.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_' ? c : '_');
        }
        return builder.ToString();
    }

    private static string ReadDataFile(string name)
    {
        if (string.IsNullOrEmpty(DataFolder) || string.IsNullOrEmpty(name))
        {
            return null;
        }
        string file = Path.Combine(DataFolder, "facebook", name + ".json");
        return File.Exists(file) ? File.ReadAllText(file) : null;
    }
}
