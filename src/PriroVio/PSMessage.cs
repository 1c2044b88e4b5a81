using System;
using System.Collections;
using UnityEngine;
using XUPorterJSON;

namespace PriroVio
{
    /// <summary>
    /// A message of the native push plugin: a JSON object whose "payload" object is the data
    /// (a message without "payload" is the data itself). PayLoad is null when the text is not a
    /// JSON object.
    /// </summary>
    public class PSMessage<T> where T : PSPayLoad
    {
        public PSMessage(string message)
        {
            Hashtable table = null;
            try
            {
                table = string.IsNullOrEmpty(message) ? null : MiniJsonExtensions.hashtableFromJson(message);
            }
            catch (Exception e)
            {
                Debug.LogWarning(string.Format("Invalid push message '{0}': {1}", message, e.Message));
            }

            if (table != null)
            {
                Hashtable payload = table["payload"] as Hashtable ?? table;
                PayLoad = (T)Activator.CreateInstance(typeof(T), payload);
            }
        }

        public T PayLoad { get; private set; }
    }
}
