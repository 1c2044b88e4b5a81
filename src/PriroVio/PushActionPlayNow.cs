/*
 * Push action that requests an immediate match through GameClient, but only while the lobby scene
 * is active.
 */
using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionPlayNow : PushAction
    {
        public PushActionPlayNow(PushMessage message) : base(message)
        {
        }

        public override PushMessage.PushActionResult Execute()
        {
            if (GameController.Instance.CurrentScene.IsLobby)
            {
                GameClient.Instance.RequestPlayNow(string.Empty);
                return PushMessage.PushActionResult.Success;
            }

            return PushMessage.PushActionResult.Error;
        }

        public override bool CanBeProcessed()
        {
            return base.CanBeProcessed() && GameController.Instance.CurrentScene.IsLobby;
        }

        public override bool IsValid()
        {
            // Valid only when Location has flag 2 set. The lobby is checked both here in
            // CanBeProcessed and in Execute, so a scene change in between yields Error.
            return base.IsValid() && CheckLocation(2);
        }
    }
}
