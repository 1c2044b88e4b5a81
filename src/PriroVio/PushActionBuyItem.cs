/*
 * Push action that starts an in-app purchase of the item named in the message data, allowed in any
 * scene except the login scene.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionBuyItem : PushAction
    {
        public PushActionBuyItem(PushMessage message) : base(message)
        {
        }

        public override PushMessage.PushActionResult Execute()
        {
            // In the login scene nothing is attempted and Error is returned, which matches
            // CanBeProcessed.
            if (!GameController.Instance.CurrentScene.IsLogin)
            {
                string item = message.Data.GetString("item", string.Empty);
                if (!string.IsNullOrEmpty(item))
                {
                    // A missing system field falls back to Unibill. Any integer is cast to the
                    // enum without a range check, and a failure inside BeginPurchase is logged and
                    // returned as Error.
                    int paymentSystem = message.Data.GetInt("system", (int)StoreController.PaymentSystem.Unibill);
                    try
                    {
                        StoreController.BeginPurchase(item, (StoreController.PaymentSystem)paymentSystem);
                        return PushMessage.PushActionResult.Success;
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(string.Format("Can not process buy item push message, paymemt system '{0}' not supported: {1}",
                            paymentSystem, e));
                    }
                }
                else
                {
	                Debug.LogWarning(string.Format("Failed to execute PushActionBuyItem. No item defined."));
                }
            }

            return PushMessage.PushActionResult.Error;
        }

        public override bool CanBeProcessed()
        {
            return base.CanBeProcessed() && !GameController.Instance.CurrentScene.IsLogin;
        }

        public override bool IsValid()
        {
            // CheckLocation needs all bits of its argument, so this passes when Location has flag
            // 2 or flag 4 set. For example, 6 passes and 1 fails.
            return base.IsValid() && 
                (CheckLocation(2) ||
                CheckLocation(4));
        }
    }
}
