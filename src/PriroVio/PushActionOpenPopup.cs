/*
 * Push action that shows the message in one of three scene popups, chosen by the integer popup
 * field.
 */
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

        /// <summary>
        /// Each value is the integer that selects it in the popup field.
        /// </summary>
        public enum Popup
        {
            PopupError = 0,
            PopupSystem = 1,
            PopupGeneric = 2,
        }

        public override PushMessage.PushActionResult Execute()
        {
            // A missing field gives -1, which matches no case, so it ends as Error.
            int popup = message.Data.GetInt("popup", -1);
            try
            {
                Popup type = (Popup)popup;
                Scene scene = GameController.Instance.CurrentScene;

                // Casting an unknown integer does not throw, so the default case raises the
                // exception that the catch turns into a logged Error. Exceptions from the scene
                // calls end there too.
                switch (type)
                {
                    case Popup.PopupError:
                        scene.ShowErrorMessage(message.GetMessage(), PopupError.FeedbackType.Neutral, false);
                        break;
                    case Popup.PopupGeneric:
                        // The dialog's result is ignored.
                        scene.ShowDialog(message.GetTitle(), message.GetMessage(), res => { }, false, false);
                        break;
                    case Popup.PopupSystem:
                        scene.ShowMessage(message.GetMessage(), message.GetTitle());
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException("popup");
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
