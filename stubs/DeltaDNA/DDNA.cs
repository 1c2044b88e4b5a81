// Stand-in for the DeltaDNA SDK (DeltaDNA.DDNA, Settings, EventBuilder): settings are kept, events are built and dropped.
using System.Collections.Generic;

namespace DeltaDNA
{
    public class Settings
    {
        public bool DebugMode;
        public bool OnFirstRunSendNewPlayerEvent = true;
        public bool OnInitSendGameStartedEvent = true;
        public bool OnInitSendClientDeviceEvent = true;
    }

    public class EventBuilder
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public EventBuilder AddParam(string key, object value)
        {
            parameters[key] = value;
            return this;
        }

        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>(parameters);
        }
    }

    public class DDNA
    {
        private static DDNA instance;

        private DDNA()
        {
            Settings = new Settings();
        }

        public static DDNA Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DDNA();
                }
                return instance;
            }
        }

        public Settings Settings { get; private set; }

        public string ClientVersion { get; set; }

        public string PushNotificationToken { get; set; }

        public string AndroidRegistrationID { get; set; }

        public bool HasStarted { get; private set; }

        public string UserID { get; private set; }

        /// <summary>
        /// Only the user id is kept and HasStarted is set. The environment key and the collect and
        /// engage URLs are ignored, whereas the DeltaDNA SDK uses them to reach its collect and
        /// engage services.
        /// </summary>
        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            UserID = userID;
            HasStarted = true;
        }

        public void StopSDK()
        {
            HasStarted = false;
        }

        public void RecordEvent(string eventName, EventBuilder eventParams)
        {
            // Analytics are dropped.
        }
    }
}
