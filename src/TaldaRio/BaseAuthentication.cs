/*
 * Collects values that describe the running client (platform, environment, game name, version and
 * locale, plus optional affiliate and promo codes) and appends them to a URL as query parameters.
 * Every property reads the game controller or locale singletons on each access. Dict builds a new
 * dictionary on each call, so it always reflects the current state. AddToUrl takes its pairs from
 * Dict.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
  public static class BaseAuthentication
  {
    /// <summary>
    /// Logs the message with the secret replaced by a placeholder.
    /// </summary>
    /// <param name="str">The message to log.</param>
    /// <param name="toAppend">The secret, which is never written to the log.</param>
    public static void LogSecret(string str, System.Object toAppend)
    {
      Debug.Log(str + "<hidden>");
    }

    public static class ExtraParams
    {
      public static string Device
      {
        get
        {
          return TaldaRio.GameController.Instance.Platform;
        }
      }

      public static string Environment
      {
        get
        {
          return TaldaRio.GameController.Instance.Env.ToString();
        }
      }

      public static string GameName
      {
        get
        {
          return TaldaRio.GameController.Instance.gameName;
        }
      }

      public static string GameVersion
      {
        get
        {
          return TaldaRio.GameController.Instance.Client.GameVersion.ToString();
        }
      }

      public static string Locale
      {
        get
        {
          return Locales.Instance.LocaleCode;
        }
      }

      public static string Affiliate
      {
        get
        {
          // Uses the deep-link "psAffiliate" value when that lookup yields one; the ?? falls back
          // to PreinstallTracking.Affiliate whenever it yields null.
          return FacebookController.DeepLinkArgs.NullChain((d) => d.GetOrDefault("psAffiliate")) ?? PreinstallTracking.Affiliate;
        }
      }

      public static string Promo
      {
        get
        {
          return FacebookController.DeepLinkArgs.NullChain((d) => d.GetOrDefault("psPromo"));
        }
      }

      public static Dictionary<string, string> Dict
      {
        get
        {
          Dictionary<string, string> dict = new Dictionary<string, string>() {
            {"device", Device},
            {"environment", Environment},
            {"gameName", GameName},
            {"gameVersion", GameVersion},
            {"locale", Locale}
          };

          // The five fixed keys are always present, and the two optional keys are added only
          // through Map; Dictionary.Add cannot collide here because neither key is in the
          // initializer.
          Affiliate.Map((a) => dict.Add("psAffiliate", a));

          Promo.Map((p) => dict.Add("psPromo", p));
          return dict;
        }
      }

      public static string AddToUrl(string url)
      {
        bool first = false;

        if (!url.Contains("?"))
        {
          url += "?";
          first = true;
        }
        else if (url.EndsWith("?"))
        {
          first = true;
        }

        foreach (KeyValuePair<string, string> entry in Dict)
        {
          if (!first)
          {
            url += "&";
          }
          else
          {
            first = false;
          }

          // EscapeDataString also escapes "&" and "=", so values that contain them stay within
          // their own parameter.
          url += Uri.EscapeDataString(entry.Key) + "=" + Uri.EscapeDataString(entry.Value);
        }

        return url;
      }
    }
  }
}
