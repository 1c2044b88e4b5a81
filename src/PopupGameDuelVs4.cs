/*
 * Versus splash for four players: four corner backgrounds slide in, and a single versus sprite
 * pops in at 2.5 scale, bounces to 1 and closes the popup.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[SuppressMessage("Gendarme.Rules.Correctness", "CheckParametersNullityInVisibleMethodsRule", Justification = "FxCop equivalent warning")]
public class PopupGameDuelVs4 : PopupGameDuel
{
    public PopupGameDuelVs4()
    {
    }

    protected override void OnStart()
    {
        base.OnStart();

        tk2dSprite bgUpLeft = this.GetSprite("BgUpLeft");
        RunBgAnimation(bgUpLeft);

        tk2dSprite bgUpRight = this.GetSprite("BgUpRight");
        RunBgAnimation(bgUpRight);

        tk2dSprite bgDownLeft = this.GetSprite("BgDownLeft");
        RunBgAnimation(bgDownLeft);

        tk2dSprite bgDownRight = this.GetSprite("BgDownRight");
        RunBgAnimation(bgDownRight);

        tk2dSprite vsImage = this.GetSprite("SpriteVs");
        // RunVsAnimation reads this 2.5 back as the size the sprite reappears at.
        vsImage.transform.localScale = new Vector2(2.5f, 2.5f);
        RunVsAnimation(vsImage, 1f, true);
    }
}
