/*
 * Versus splash for three players: three backgrounds slide in, and two versus sprites start at 1.8
 * scale and bounce down to 0.7.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[SuppressMessage("Gendarme.Rules.Correctness", "CheckParametersNullityInVisibleMethodsRule", Justification = "FxCop equivalent warning")]
public class PopupGameDuelVs3 : PopupGameDuel
{
    public PopupGameDuelVs3()
    {
    }

    protected override void OnStart()
    {
        base.OnStart();

        tk2dSprite bgLeft = this.GetChildSprite("BgLeft");
        RunBgAnimation(bgLeft);

        tk2dSprite bgCenter = this.GetChildSprite("BgCenter");
        RunBgAnimation(bgCenter);

        tk2dSprite bgRight = this.GetChildSprite("BgRight");
        RunBgAnimation(bgRight);

        tk2dSprite vsLeftImage = this.GetChildSprite("SpriteVsLeft");
        vsLeftImage.transform.localScale = new Vector2(1.8f,1.8f);
        // Only the right sprite's sequence closes the popup. Both sequences still notify the
        // GameScene, because RunVsAnimation does so in either branch.
        RunVsAnimation(vsLeftImage, 0.7f,false);

        tk2dSprite vsRightImage = this.GetChildSprite("SpriteVsRight");
        vsRightImage.transform.localScale = new Vector2(1.8f,1.8f);
        RunVsAnimation(vsRightImage, 0.7f,true);
    }
}
