/*
 * Configures one choice in the daily gift popup: Init shows the offered benefit (an item image,
 * coins or credits) and binds the choose button to the social or ad action that earns it. Most
 * actions close PopupDailyGift after success and request the reward with RequestLobbyAction using
 * this benefit's id. PlayerPrefs keys under "dailyGift." record the facebook choice, the invite
 * count and whether the video was used.
 */
using System;
using UnityEngine;
using TaldaRio.Extensions;
using PriroVio;
using Facebook;


using TaldaRio;


public class DailyGiftWidget : Widget
{
    public enum RewardType
    {
        FBLogin,
        Permissions,
        Share,
        InviteFriends,
        Video,
        LoginGoogle
    }

    /// <summary>
    /// Applied to the description label's shader for items and coins; creditsPreset is used for
    /// credits.
    /// </summary>
    public ShaderPreset normalPreset;
    public ShaderPreset creditsPreset;
    private tk2dTextMesh labelDescription;
    private tk2dSprite spriteItem;
    private Button chooseButton;
    /// <summary>
    /// Benefit id sent with the reward request when the action succeeds.
    /// </summary>
    private int id;
    private RewardType reward;
    private CustomShader shader;

    protected override void OnAwake()
    {
        base.OnAwake();

        labelDescription = GetChildLabel("LabelDescription");
        spriteItem = GetChildSprite("Item");
        chooseButton = GetChildButton("ButtonChoose");
    }

    /// <summary>
    /// OnAwake must run first, since the label, sprite and button it looked up are used here.
    /// </summary>
    public void Init(Benefit benefit, RewardType typeOfReward)
    {
        id = benefit.GetId();
        shader = this.GetChildWidget<CustomShader>("LabelDescription");

        reward = typeOfReward;

        // Descriptions other than these three leave the label, sprite and shader unchanged.
        switch (benefit.Description)
        {
            case Benefit.BenefitDesc.LobbyItem:
                Item item = benefit.GetValue() as Item;
                labelDescription.text = item.Title;
                Action<bool, GameObject> spriteAction = delegate(bool result, GameObject go)
                {
                };

                // The download callback does nothing with its result.
                DownloadImage(item.StoreGraphic, spriteItem.gameObject, DownloadController.CacheType.ExpireTime, null, new Vector2(), spriteAction);

				shader.SetPreset(normalPreset);
                break;

            case Benefit.BenefitDesc.LobbyCoins:
				// Shows the localized currency name with the amount on a second line.
				labelDescription.text = PersistentSingleton<Locales, HideInHierarchy>.Instance.Get("Generic.Currency.Coins")+"\n"+ benefit.GetValue().ToString();
				spriteItem.SetSprite("monedas4");
				shader.SetPreset(normalPreset);
                break;

            case Benefit.BenefitDesc.LobbyCredits:
				labelDescription.text = PersistentSingleton<Locales, HideInHierarchy>.Instance.Get("Generic.Currency.Credits")+"\n"+ benefit.GetValue().ToString();
				spriteItem.SetSprite("creditos6");
				shader.SetPreset(creditsPreset);
                break;
        }

        switch (reward)
        {
            case RewardType.FBLogin:
                chooseButton.OnTouched = delegate(Button _)
                {
                	// Only the first id is stored; later facebook choices do not overwrite it.
                	if (!PlayerPrefs.HasKey("dailyGift.facebook"))
                	{
						PlayerPrefs.SetInt("dailyGift.facebook", id);
                	}
                    // No reward request is made here; the popup closes right after the account
                    // match is started.
                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.MatchFacebookAccount();
                    this.ClosePopup<PopupDailyGift>(null);
                };
                break;

            case RewardType.InviteFriends:
                chooseButton.OnTouched = delegate(Button _)
                {
                    this.OpenPopup<PopupInviteFriends>(delegate(PopupInviteFriends p) {
						// The reward is requested only when the invite popup reports success.
						p.Init(null,null,null,delegate(bool res)
						{
							if (res)
							{
								// PlayerPrefs.GetInt returns 0 for a missing key, so the first
								// successful invite stores 1.
								int invited = PlayerPrefs.GetInt("dailyGift.invite");
								invited++;
								PlayerPrefs.SetInt("dailyGift.invite", invited);
								gameClient.RequestLobbyAction("social.dailyGift", 10, id);
								this.ClosePopup<PopupDailyGift>(null);
							}
						});
                    });
                    
                };
                break;

			case RewardType.LoginGoogle:
				chooseButton.OnTouched = delegate(Button _)
				{
				};
			break;

            case RewardType.Permissions:
                chooseButton.OnTouched = delegate(Button _)
                {
                    // The reward is requested only in the callback, after the listed facebook
                    // permissions are in place.
                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController.CheckScopeAndRun("email,user_birthday,publish_actions,user_friends", delegate()
                    {
                        gameClient.RequestLobbyAction("social.dailyGift", 10, id);
                        this.ClosePopup<PopupDailyGift>(null);
                    });
                };
                break;

            case RewardType.Share:
                chooseButton.OnTouched = delegate(Button _)
                {
                    FacebookController.ShareStandard(delegate(FBResult res)
                    {
                        // A share counts only when there is no error and the response text lacks
                        // the cancelled flag; a counted share also deletes the video marker.
                        if (!res.Text.Contains("\"cancelled\":true") && string.IsNullOrEmpty(res.Error))
                        {
                            gameClient.RequestLobbyAction("social.dailyGift", 10, id);
                            PlayerPrefs.DeleteKey("dailyGift.video");
                            this.ClosePopup<PopupDailyGift>(null);
                        }
                    });
                };
                break;

            case RewardType.Video:
                chooseButton.OnTouched = delegate(Button _)
                {
                    PersistentSingleton<AdController, ShowInHierarchy>.Instance.PlayAd("idle", false, delegate(bool ok)
                    {
                        // A failed ad still marks the video as done and sends
                        // RequestHaveRewardAction from the error popup, without requesting the
                        // reward.
                        if (!ok)
                        {
                            this.OpenPopup<PopupError>(delegate(PopupError p)
                            {
								p.SetText(PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupError.NoVideosAvailable"));
                                p.SetFeedback(PopupError.FeedbackType.Neutral);
                                
                                PlayerPrefs.SetString("dailyGift.video", "done");
                                gameClient.RequestHaveRewardAction("social.dailyGift", 0);
                            });
                        }
                        else
                        {
                            PlayerPrefs.SetString("dailyGift.video", "done");
                            gameClient.RequestLobbyAction("social.dailyGift", 10, id);
                        }
                        
                        // Runs whether or not the ad played.
                        this.ClosePopup<PopupDailyGift>(null);
                    });
                };
                break;

            default:
                Debug.LogError("Reward not supported.");
                break;
        }
    }
}
