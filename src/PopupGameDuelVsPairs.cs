/*
 * Versus splash for a pairs game, using the same two-background, single-sprite sequence as the
 * two-player one: pop in at 2.5, bounce to 1, then close.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[SuppressMessage("Gendarme.Rules.Correctness", "CheckParametersNullityInVisibleMethodsRule", Justification = "FxCop equivalent warning")]
public class PopupGameDuelVsPairs : PopupGameDuel
{
    public PopupGameDuelVsPairs()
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
        RunVsAnimation(vsImage, 1f, true);
    }
}
