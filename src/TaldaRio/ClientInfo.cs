using System;
using System.Globalization;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// What the analytics events tell of the device and its owner's settings. What the device
    /// does not say is "UNKNOWN".
    /// </summary>
    public static class ClientInfo
    {
        public const string Unknown = "UNKNOWN";

        /// <summary>
        /// "ANDROID", "IOS", or the engine's name of any other platform in capitals.
        /// </summary>
        public static string Platform
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.Android:
                        return "ANDROID";
                    case RuntimePlatform.IPhonePlayer:
                        return "IOS";
                    default:
                        return Application.platform.ToString().ToUpperInvariant();
                }
            }
        }

        public static string DeviceName
        {
            get { return Environment.MachineName; }
        }

        public static string DeviceType
        {
            get { return ScreenUtils.IsTabletDevice() ? "TABLET" : "MOBILE_PHONE"; }
        }

        public static string DeviceModel
        {
            get { return Unknown; }
        }

        public static string Manufacturer
        {
            get { return Unknown; }
        }

        public static string OperatingSystem
        {
            get { return Platform; }
        }

        public static string OperatingSystemVersion
        {
            get { return Environment.OSVersion.Version.ToString(); }
        }

        /// <summary>
        /// The offset from UTC now, as "+01" or "-0530".
        /// </summary>
        public static string TimezoneOffset
        {
            get
            {
                TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
                string sign = offset < TimeSpan.Zero ? "-" : "+";
                offset = offset.Duration();
                return sign + offset.Hours.ToString("00") + (offset.Minutes != 0 ? offset.Minutes.ToString("00") : string.Empty);
            }
        }

        /// <summary>
        /// Two-letter ISO code of the device's language, as "en".
        /// </summary>
        public static string LanguageCode
        {
            get
            {
                string code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                return string.IsNullOrEmpty(code) || code == "iv" ? "en" : code;
            }
        }

        /// <summary>
        /// Two-letter ISO code of the device's country, as "ES"; "ZZ" when it has none.
        /// </summary>
        public static string CountryCode
        {
            get
            {
                try
                {
                    return new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName;
                }
                catch (ArgumentException)
                {
                    return "ZZ";
                }
            }
        }

        /// <summary>
        /// Language and country, as "en_ES".
        /// </summary>
        public static string Locale
        {
            get { return LanguageCode + "_" + CountryCode; }
        }
    }
}
