/*
 * Versus splash for two players: two backgrounds slide in, and one versus sprite pops in at 2.5
 * scale, bounces to 1 and then closes the popup.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[SuppressMessage("Gendarme.Rules.Correctness", "CheckParametersNullityInVisibleMethodsRule", Justification = "FxCop equivalent warning")]
public class PopupGameDuelVs2 : PopupGameDuel
{
    public PopupGameDuelVs2()
    {
    }

    protected override void OnStart()
    {
        base.OnStart();

        tk2dSprite bgLeft = this.GetSprite("BgLeft");
        RunBgAnimation(bgLeft);

        tk2dSprite bgRight = this.GetSprite("BgRight");
        RunBgAnimation(bgRight);

        tk2dSprite vsImage = this.GetSprite("SpriteVs");
        vsImage.transform.localScale = new Vector2(2.5f, 2.5f);
        RunVsAnimation(vsImage, 1f,true);
    }
}
