/*
 * Offers ways to earn free coins: a rewarded video, inviting friends, a TrialPay offer, a Facebook
 * like and a share. OnAwake wires each button and asks the server whether sharing still earns a
 * reward. OnStart shrinks the share button to zero scale. CheckIfRewardIsAvailable, registered for
 * the server's reply, then either grows the button back or hides and disables it.
 */
using Sfs2X.Entities.Data;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

[SuppressMessage("Gendarme.Rules.Correctness", "CheckParametersNullityInVisibleMethodsRule",
    Justification = "FxCop equivalent warning")]
[SuppressMessage("Gendarme.Rules.Correctness", "EnsureLocalDisposalRule", Justification = "FxCop equivalent warning")]
public class PopupFreeCoins : Popup
{
    /// <summary>
    /// Kept in a field because the server reply, which arrives after OnAwake, decides whether the
    /// button is shown.
    /// </summary>
    private Button shareButton;

    public PopupFreeCoins()
    {
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        GetChildButton("ButtonClose").OnTouched = delegate { this.Close(); };

        // The popup closes before the ad plays. If the ad callback reports false, an error popup
        // opens instead, styled as neutral feedback.
        GetChildButton("ButtonVideo").OnTouched = delegate
        {
            this.Close();
            PersistentSingleton<AdController, ShowInHierarchy>.Instance.PlayAd("reward", true, (bool ok) => { if (!ok) this.OpenPopup<PopupError>(p => { p.SetText(Locales.GetInstance().Get("PopupError.NoVideosAvailable")); p.SetFeedback(PopupError.FeedbackType.Neutral); }); });

        };

        GetChildButton("ButtonInviteFriends").OnTouched = delegate
        {
            // Goes ahead only when the Facebook login check passes; otherwise this handler leaves
            // the popup open.
            if(this.CurrentScene.CheckFacebookLoginOrError("PopupSystem.FacebookLoginReminder", null))
            {
                this.Close();
                this.OpenPopup<PopupInviteFriends>(p => p.Init());
            }
        };

        GetChildButton("ButtonMoreOffers").OnTouched = delegate
        {
            this.Close();

            // Same close-then-show flow as the video button, using the TrialPay provider looked up
            // on AdController.
            PersistentSingleton<AdController, ShowInHierarchy>.Instance.Find<TrialPayProvider>().Map(
                    trialpay => trialpay.ShowAd("coins", false, ok => { if (!ok) this.OpenPopup<PopupError>(p => { p.SetText(Locales.GetInstance().Get("PopupError.NoVideosAvailable")); p.SetFeedback(PopupError.FeedbackType.Neutral); }); }));
        };

        GetChildButton("ButtonLike").OnTouched = delegate
        {
            this.Close();
            Application.OpenURL("https://www.facebook.com/ExampleGameStudio");
        };

        shareButton = GetChildButton("ButtonShare");
        shareButton.OnTouched = delegate
        {
            // Like the invite button, this needs the Facebook login check to pass before closing
            // and sharing.
            if (this.CurrentScene.CheckFacebookLoginOrError("PopupSystem.FacebookShareReminder", null)){
                this.Close();
                FacebookController.ShareStandard(null);
            }
        };

        // The reply comes back as a "lobby.haveRewardAction" event, which RegisterServerCommands
        // routes to CheckIfRewardIsAvailable.
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestHaveRewardAction("social.share", 1);
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Zero scale keeps the share button invisible until the reward reply says coins are on
        // offer.
        shareButton.gameObject.transform.localScale = Vector3.zero;

    }

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        SubscribeToServerEvent("lobby.haveRewardAction", CheckIfRewardIsAvailable);
    }

    private void OnRewardAction(ServerCommand command)
    {
        SFSObject paramsObj = command.SmartFoxEvent.Params["params"] as SFSObject;
        if (paramsObj.ContainsKey("benefits"))
        {
            List<Benefit> benefits = SFSObjectWrapper<Benefit>.CreateFromArray(paramsObj.GetSFSArray("benefits"));
            for (int i = 0; i < benefits.Count; i++)
            {
                Debug.Log(benefits[i].ToString());
            }
        }
    }

    /// <summary>
    /// Shows the share button only when the reply lists a coins benefit. A missing benefits list,
    /// or one with no coins benefit, ends in the hide and disable at the bottom.
    /// </summary>
    private void CheckIfRewardIsAvailable(ServerCommand command)
    {
        SFSObject paramsObj = command.SmartFoxEvent.Params["params"] as SFSObject;
        // Replies for other actions (the lobby's daily gift) are not this popup's.
        if (!"social.share".Equals(paramsObj.GetUtfString("d")))
        {
            return;
        }
        if (paramsObj.ContainsKey("benefits"))
        {
            List<Benefit> benefits = SFSObjectWrapper<Benefit>.CreateFromArray(paramsObj.GetSFSArray("benefits"));
            for (int i = 0; i < benefits.Count; i++)
            {
                if (benefits[i].IsCoins())
                {
                    // Grows the button from its zeroed size back to scale 1 with an elastic
                    // overshoot.
                    NodeActionScaleTo actionScaleUp = new NodeActionScaleTo(1f, 1f, false);
                    actionScaleUp.Interpolator = new TaldaRio.Interpolator.ElasticOut(1);

                    shareButton.SetActive(true);
                    shareButton.Enable();
                    shareButton.RunAction(actionScaleUp);

                    // Stops at the first coins benefit, so the hide below is skipped.
                    return;
                }
            }
        }

        shareButton.gameObject.SetActive(false);
        shareButton.Disable();
    }
}
