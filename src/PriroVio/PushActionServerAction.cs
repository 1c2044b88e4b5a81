/*
 * Push action that posts a form to the url in the message data. The form carries the payload as
 * JSON, plus the game and user identifiers and the message UUID.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionServerAction : PushAction
    {
        public PushActionServerAction(PushMessage message) : base(message)
        {
        }

        public override PushMessage.PushActionResult Execute()
        {
            string url = message.Data.GetString("url", string.Empty);
            if (!string.IsNullOrEmpty(url))
            {
                var payload = message.Data.GetHash("payload", null);
                // A missing payload is sent as an empty table, so the payload field is always
                // present.
                if (payload == null)
                    payload = new System.Collections.Hashtable();

                var form = new Dictionary<string, string>();
                form.Add("payload", payload.ToJSONString());
                form.Add("gameName", GameController.Instance.gameName);
                form.Add("gameVersion", GameClient.Instance.GameVersion.ToString());
                form.Add("idVideoGame", GameClient.Instance.IdVideoGame.ToString());
                form.Add("idUser", GameClient.Instance.IdUser.ToString());
                form.Add("uuid", message.UUID);

                // Success means only that the form was handed to HTTPClient; the server's reply is
                // not awaited here.
                HTTPClient.Instance.SendForm(url, form);
                return PushMessage.PushActionResult.Success;
            }
            else
            {
                Debug.LogWarning(string.Format("Failed to execute PushActionServerAction. No url defined."));
            }

	        return PushMessage.PushActionResult.Error;
        }
    }
}
