using UnityEngine;
using System;
using System.Xml;
using System.Xml.Linq;


/**
 * Utils to handle the platform configuration
 */
namespace TaldaRio
{
    public class TalsavikConfiguration
    {
        public enum Maintenance
        {
            Maintenance = 0,
        }

        /// The unparsed SmartFoxConfig xml
        public string Xml { get; private set; }
        /// When was this config downloaded
        public long Timestamp { get; private set; }
        /// The sfs host
        public string Host { get; private set; }
        /// The sfs port
        public int Port { get; private set; }
        /// The sfs zone
        public string Zone { get; private set; }

        /**
         * Parses the provided xml and returns a new TalsavikConfiguration object
         *
         * @param {string} xml - the unparsed xml string
         * 
         * @returns {Either<TalsavikConfiguration.Maintenance, TalsavikConfiguration>} error on parsing, or a new TalsavikConfiguration
         */
        public static Either<TalsavikConfiguration.Maintenance, TalsavikConfiguration> Parse(string xml)
        {
            return Parse(TimeUtils.CurrentTimeMillis(), xml);
        }

        /// <summary>
        /// Taking the timestamp as a parameter lets LoadCache keep the saved time instead of the
        /// current time.
        /// </summary>
        static Either<TalsavikConfiguration.Maintenance, TalsavikConfiguration> Parse(long timestamp, string xml) // static for testing
        {
            try
            {
                TalsavikConfiguration conf = new TalsavikConfiguration();
                conf.Xml = xml;
                conf.Timestamp = timestamp;

                XDocument doc = XDocument.Parse(xml);
                XElement elem = doc.Element("SmartFoxConfig");

                var dict = new System.Collections.Generic.Dictionary<string, string>();
                // Child elements are keyed by their names. A repeated name makes Dictionary.Add
                // throw, which ends in Maintenance.
                foreach (XElement xe in elem.Elements())
                {
                    string name = xe.Name.ToString();
                    string value = xe.Value;
                    dict.Add(name, value);
                }

                conf.Host = dict["ip"];
                conf.Port = Int32.Parse(dict["port"]);
                conf.Zone = dict["zone"];

                return Either<TalsavikConfiguration.Maintenance, TalsavikConfiguration>.Right(conf);
            }
            catch (Exception)
            {
                // Any exception becomes Maintenance instead of propagating. This includes
                // malformed xml, a missing SmartFoxConfig root, a missing ip, port or zone, or a
                // port that is not an integer.
                return Either<TalsavikConfiguration.Maintenance, TalsavikConfiguration>.Left(TalsavikConfiguration.Maintenance.Maintenance);
            }
        }

        /**
         * Loads the cached xml. The cache can be invalid or null when there's any problem
         *
         * @returns {TalsavikConfiguration} null if not found or invalid/expired
         */
        public static TalsavikConfiguration LoadCache()
        {
            string env = GameController.Instance.Env.ToString();
            // A cache written under a different Env is ignored.
            if (PlayerPrefs.GetString("LAST_CONNECTION_CACHE_ENV", string.Empty) != env)
            {
                return null;
            }

            var timestamp = Convert.ToInt64(PlayerPrefs.GetString("LAST_CONNECTION_CACHE_TIMESTAMP", "0"));
            // The stored default "0" means no cache has been saved.
            if (timestamp <= 0)
            {
                return null;
            }

            var xml = PlayerPrefs.GetString("LAST_CONNECTION_CACHE_XML", string.Empty);
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            var res = Parse(timestamp, xml);
            // Cached xml that no longer parses gives null, not Maintenance.
            return res.Match(
                _ => (TalsavikConfiguration)null,
                cfg => cfg
            );
        }

        /**
         * Saves the cache
         */
        public void SaveCache()
        {
            string env = GameController.Instance.Env.ToString();
            PlayerPrefs.SetString("LAST_CONNECTION_CACHE_ENV", env);
            PlayerPrefs.SetString("LAST_CONNECTION_CACHE_XML", Xml);
            // Stamps the time of saving, not this object's Timestamp.
            PlayerPrefs.SetString("LAST_CONNECTION_CACHE_TIMESTAMP", TimeUtils.CurrentTimeMillis().ToString());
        }
    }


    /**
     * Maintenance error extensions
     */
    public static class MaintenanceExt
    {
        public static string DebugText(this TalsavikConfiguration.Maintenance? error)
        {
            // A null value means there is no Maintenance result, and it reads as "Network error".
            return error != null ? error.Value.DebugText() : "Network error";
        }

        public static string DebugText(this TalsavikConfiguration.Maintenance error)
        {
            return "Maintenance";
        }
    }
}
