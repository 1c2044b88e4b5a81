/*
 * Base for the versus splash shown before a duel. Init puts each active player's id, nickname and
 * level into the numbered player widgets. Subclasses call RunBgAnimation and RunVsAnimation from
 * OnStart to slide the backgrounds in and pop up the versus sprite. A versus sequence can close
 * the popup itself, and when it finishes it tells a GameScene that the duel popup is done.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics.CodeAnalysis;
using TaldaRio;

[SuppressMessage("Gendarme.Rules.Correctness", "CheckParametersNullityInVisibleMethodsRule", Justification = "FxCop equivalent warning")]
[SuppressMessage("Gendarme.Rules.Correctness", "EnsureLocalDisposalRule", Justification = "FxCop equivalent warning")]
public class PopupGameDuel : Popup
{
    /// <summary>
    /// Seconds each background waits before it starts moving.
    /// </summary>
    private const float DELAY_INIT = 0.3f;
    /// <summary>
    /// Passed to the background move, and also used for the pause before closing: ANIM_TIME - 0.5 =
    /// 1.5 s.
    /// </summary>
    private const float ANIM_TIME = 2f;

    public PopupGameDuel()
    {
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        this.applyDim = false;
        this.Closable = false;
    }

    public virtual void Init(List<GameObject> playerBoxes)
    {
        // numChild advances only when a widget is found, so players fill WidgetPlayer1, 2 and so
        // on in the order of the active boxes. A missing slot makes every later box look up that
        // same name.
        int numChild = 1;
        foreach (GameObject playerBox in playerBoxes)
        {
            if (!playerBox.activeSelf)
            {
                continue;
            }

            GameDuelPlayerWidget widget = this.GetChildWidget<GameDuelPlayerWidget>("WidgetPlayer" + numChild);
            if (widget == null)
            {
                continue;
            }
            numChild++;
            WidgetPlayerBox playerBoxWidget = playerBox.GetComponent<WidgetPlayerBox>();

            widget.Init(playerBoxWidget.UserVars.TalsavikId, this.gameClient.GetNickname(playerBoxWidget.UserVars.PlayerId), playerBoxWidget.UserVars.Level);
        }
    }

    protected void RunVsAnimation(tk2dSprite vsImage, float scaleTo,bool close)
    {
        // The scale a subclass sets just before this call is kept as the size the sprite reappears
        // at. Vs2, for example, sets 2.5, so the sprite pops in at 2.5 and then bounces to 1.
        float scaleOrigin = vsImage.transform.localScale.x;
        Node vsNode = vsImage.GetComponent<Node>();
        // Zero scale hides the sprite during the 1.3 s delay, until the show step restores
        // scaleOrigin.
        vsImage.transform.localScale = new Vector2(0,0);

        NodeActionDelay delay = new NodeActionDelay(1.3f);
     
        NodeActionInvoke show = new NodeActionInvoke(() =>
        {
            vsImage.transform.localScale = new Vector2(scaleOrigin, scaleOrigin);
        });

        NodeActionScaleTo scaleToNode = new NodeActionScaleTo(1.2f,scaleTo);
        scaleToNode.Interpolator = new TaldaRio.Interpolator.BounceOut();

        if (close){
            // Only sequences with close set play the sound, wait, then close the popup.
            NodeActionDelay timeToClose = new NodeActionDelay(ANIM_TIME-0.5f);
            NodeActionInvoke closeDuel = new NodeActionInvoke(() => { this.Close(); });
            NodeActionPlaySound sound = new NodeActionPlaySound("Common/Audio/game-duel");

            // Both branches notify the GameScene when their sequence ends, so a subclass that runs
            // two sequences sends two notifications.
            vsNode.RunAction(new NodeActionSequence(delay, sound, show, scaleToNode, timeToClose,closeDuel).OnFinish((a) => { if (CurrentScene is GameScene) { ((GameScene)CurrentScene).OnDuelPopupFinished(); } }));
        }else{
            vsNode.RunAction(new NodeActionSequence(delay, show, scaleToNode).OnFinish((a) => { if (CurrentScene is GameScene) { ((GameScene)CurrentScene).OnDuelPopupFinished(); } }));
        }
    }

    protected void RunBgAnimation(tk2dSprite bgImage)
    {
        Node bgNode = bgImage.GetComponent<Node>();

        // Each background waits DELAY_INIT, then moves to (0,0) with a bouncing ease.
        NodeActionDelay delay = new NodeActionDelay(DELAY_INIT);

        NodeActionMoveTo moveTo = new NodeActionMoveTo(ANIM_TIME,new Vector2(0,0));
        moveTo.Interpolator = new TaldaRio.Interpolator.BounceOut();

        bgNode.RunAction(new NodeActionSequence(delay, moveTo));
    }
}
