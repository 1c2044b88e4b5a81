/*
 * Push action that requests currency packs for the currency given in the message data, outside the
 * login scene only.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionStore : PushAction
    {
        public PushActionStore(PushMessage message) : base(message)
        {
        }

        public override PushMessage.PushActionResult Execute()
        {
            if (!GameController.Instance.CurrentScene.IsLogin)
            {
                int currency = message.Data.GetInt("currency", -1);
                // -1 is the default for a missing field, so a message that sends -1 itself is also
                // treated as having no currency.
                if (currency != -1)
                {
                    GameClient.Instance.RequestCurrencyPacks(currency);
                    return PushMessage.PushActionResult.Success;
                }

                Debug.LogWarning(string.Format("Failed to execute PushActionStore. No Currency defined."));
            }

            return PushMessage.PushActionResult.Error;
        }

        public override bool CanBeProcessed()
        {
            return base.CanBeProcessed() && !GameController.Instance.CurrentScene.IsLogin;
        }

        public override bool IsValid()
        {
            // Same location rule as PushActionBuyItem: flag 2 or flag 4 of Location must be set.
            return base.IsValid() &&
                   (CheckLocation(2) ||
                    CheckLocation(4));
        }
    }
}
