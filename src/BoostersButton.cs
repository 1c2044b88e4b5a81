using TaldaRio;

public class BoostersButton : CornerMenuButton
{
    protected override void NotifyTouched()
    {
       
        base.NotifyTouched();

        //we need to get the user inventory, so agg campaigns can be replaced if it's the case.
        gameClient.RequestInventory(ItemScope.Game, null, (int)gameClient.GetPlayerTalsavikId());

        OpenPopup<PopupPowerUps>(p => p.Init());
    }
}
