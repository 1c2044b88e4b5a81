/*
 * Push action that opens the app store page for the id in the message data; an empty or missing id
 * is logged as a warning and returns Error without opening anything.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionOpenAppStore : PushAction
    {
        public PushActionOpenAppStore(PushMessage message) : base(message)
        {
        }

        public override PushMessage.PushActionResult Execute()
        {
            string id = message.Data.GetString("id", string.Empty);
            if (!string.IsNullOrEmpty(id))
            {
                Utils.OpenAppStore(id);                
                return PushMessage.PushActionResult.Success;
            }

	        Debug.LogWarning(string.Format("Failed to execute PushActionOpenAppStore. No id defined."));

	        return PushMessage.PushActionResult.Error;
        }
    }
}
