using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionOpenPopup : PushAction
    {
        public PushActionOpenPopup(PushMessage message) : base(message)
        {
        }

        public enum Popup
        {
            PopupError = 0,
            PopupSystem = 1,
            PopupGeneric = 2,
        }

        public override PushMessage.PushActionResult Execute()
        {
            int popup = message.Data.GetInt("popup", -1);
            try
            {
                Popup type = (Popup)popup;

                switch (type)
                {
                    case Popup.PopupError:
                        break;
                    case Popup.PopupGeneric:
                        break;
                    case Popup.PopupSystem:
                        break;
                }

                return PushMessage.PushActionResult.Success;
            }
            catch (System.Exception e)
            {
                Debug.LogError(string.Format("Can not open unknown popup '{0}': {1}", popup, e));
            }

            return PushMessage.PushActionResult.Error;
        }
    }
}
