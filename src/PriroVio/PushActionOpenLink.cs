/*
 * Push action that opens the url in the message data with Application.OpenURL and returns Success
 * once the call is made. An empty or missing url is logged and returns Error.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionOpenLink : PushAction
    {
        public PushActionOpenLink(PushMessage message) : base(message)
        {
        }

        public override PushMessage.PushActionResult Execute()
        {
            string url = message.Data.GetString("url", string.Empty);
            if (!string.IsNullOrEmpty(url))
            {
                Application.OpenURL(url);
                return PushMessage.PushActionResult.Success;
            }

	        Debug.LogWarning(string.Format("Failed to execute PushActionOpenLink. No url defined."));

	        return PushMessage.PushActionResult.Error;
        }
    }
}
