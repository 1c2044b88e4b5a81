/*
 * Displays a player's profile from server data: name, level, coins, credits, achievements,
 * lifetime and weekly game statistics, and avatar. OnAwake caches the labels and wires the buttons
 * that act the same for every profile, so it must run before InitPopup. InitPopup compares the id
 * with the local player. For the own profile it may show a change-nick button directly or request
 * the inventory. The reply reaches OnReceivedInventory through the subscription made in
 * RegisterServerCommands and uses the buttonChangeNick field set by InitPopup. For other players
 * it arranges challenge, invite and layout elements; InitCommonInfo then fills the shared
 * statistics.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

public class PopupUserProfile : TaldaRio.Popup
{
    /// <summary>
    /// Avatar placement values passed to InitImage in InitCommonInfo; avatarScale is used for both
    /// axes.
    /// </summary>
    public Vector2 avatarPosition = new Vector2(5.2f, 5.7f);
    public float avatarRotation = 358.88f;
    public float avatarScale = 1.09f;

    /// <summary>
    /// Global flag names: the first enables nick change for the own profile without an inventory
    /// check, the second enables the inventory-based check.
    /// </summary>
    const string CHANGE_NICK_FOR_ALL_PROP = "change_nick_for_all";
    const string CHANGE_NICK_IS_ACTIVE_PROP = "change_nick_is_active";

    tk2dTextMesh userName;
    tk2dTextMesh userLevel;
    tk2dTextMesh currentCoins;
    tk2dTextMesh totalCoins;
    tk2dTextMesh credits;
    tk2dTextMesh experience;
    tk2dTextMesh achievements;
    tk2dTextMesh playedGames;
    tk2dTextMesh wins;
    tk2dTextMesh victories;
    tk2dTextMesh playedGamesWeekly;
    tk2dTextMesh winsWeekly;
    tk2dTextMesh victoriesWeekly;
    tk2dTextMesh weeklyPercent;

    Avatar userAvatar;
    /// <summary>
    /// Set by IsFriend when the profile belongs to a friend; the challenge and invite handlers read
    /// it when touched.
    /// </summary>
    Friend friend;

    Button buttonChangeNick;

    ProgressBar spinBar;

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        // Inventory replies go to OnReceivedInventory; InitPopup requests them when the
        // change-nick flag is active.
        SubscribeToServerExtension("store.inventory", OnReceivedInventory);
    }

    void OnReceivedInventory(ISFSObject obj)
    {
        ISFSArray inventory = obj.GetSFSArray("inventory");

        if (inventory != null)
        {
            // Scans each item's equipment types and stops at the first changenickname entry, even
            // outside the lobby, where no button is shown. A missing array does nothing, so the
            // button stays hidden as InitPopup left it.
            foreach (SFSObject items in inventory)
            {
                var item = items.GetSFSObject("item");
                string[] equipmentTypes = item.GetUtfStringArray("equipmentTypes");
                foreach (string equipmentType in equipmentTypes)
                {
                    if (equipmentType.Equals("changenickname"))
                    {
                        var scene = GameController.GetCurrentScene();
                        if (scene.IsLobby)
                        {
                            buttonChangeNick.gameObject.SetActive(true);

                            // maxUses is captured by the handler and handed to the change-nick
                            // popup; the for-all path in InitPopup passes -1 instead.
                            int uses = item.GetInt("maxUses");

                            buttonChangeNick.OnTouched = _ =>
                            {
                                OpenPopup<PopupChangeNick>(p =>
                                {
                                    p.Init(uses);
                                });
                            };
                        }

                        return;
                    }
                }
            }
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        spinBar = gameObject.GetComponentInChildren<ProgressBar>();

        var buttonClose = GetChildButton("ButtonClose");
        buttonClose.OnTouched += _ =>
        {
            Close();
        };

        // The invite button opens the GetSocial-based invite popup when that service is ready,
        // otherwise the plain invite-friends popup.
        if (GetSocialExt.IsGetSocialReady)
        {
            var buttonInvite = GetChildButton("ButtonInviteFriends");
            buttonInvite.OnTouched += Button =>
            {
                OpenPopup<PopupSmartInvites>(p =>
                {
                    p.Init();
                });
            };
        }
        else
        {
            var buttonInvite = GetChildButton("ButtonInviteFriends");
            buttonInvite.OnTouched += Button =>
            {
                OpenPopup<PopupInviteFriends>(p =>
                {
                    p.Init();
                });
            };
        }

        // These currency buttons issue the matching pack request whatever profile is shown;
        // InitPopup later hides the coin ones for other players.
        GetChildButton("ButtonBuyCoins").OnTouched += _ =>
        {
            gameClient.RequestCurrencyPacks(StoreCurrencyPack.TypeMoney);
        };

        GetChildButton("ButtonPlusCoins").OnTouched += _ =>
        {
            gameClient.RequestCurrencyPacks(StoreCurrencyPack.TypeMoney);
        };

        GetChildButton("ButtonPlusCredits").OnTouched += _ =>
        {
            gameClient.RequestCurrencyPacks(StoreCurrencyPack.TypeCredits);
        };

        userAvatar = GetChildAvatar("SpriteUserAvatar");

        userName = GetChildLabel("LabelUserName");
        userLevel = GetChildLabel("LabelLevel");
        currentCoins = GetChildLabel("LabelCurrentCoins");
        totalCoins = GetChildLabel("LabelTotalCoins");
        experience = GetChildLabel("LabelExperience");
        credits = GetChildLabel("LabelCredits");
        achievements = GetChildLabel("LabelTotalAchievements");
        playedGames = GetChildLabel("LabelPlayedNumber");
        wins = GetChildLabel("LabelWinsNumber");
        victories = GetChildLabel("LabelVictoryNumber");
        playedGamesWeekly = GetChildLabel("LabelWeeklyPlayedNumber");
        winsWeekly = GetChildLabel("LabelWeeklyWinsNumber");
        victoriesWeekly = GetChildLabel("LabelWeeklyVictoryNumber");
        weeklyPercent = GetChildLabel("LabelPercentage");
    }

    /// <summary>
    /// parameters must carry id, n, p, c, wc, a, g and wg, which InitCommonInfo reads; id decides
    /// whether this is the local player's profile.
    /// </summary>
    public void InitPopup(SFSObject parameters)
    {
        long id = parameters.GetLong("id");

        var achievementsButton = GetChildButton("ButtonAchievements");
        // The local names differ from the objects: buttonPlusCoins holds ButtonBuyCoins and
        // buttonPlusCredits holds ButtonBuyCredits.
        var buttonPlusCoins = GetChildButton("ButtonBuyCoins");
        var buttonPlusCredits = GetChildButton("ButtonBuyCredits");
        var buttonInvite = GetChildButton("ButtonInvite");
        var buttonChallenge = GetChildButton("ButtonChallenge");

        bool changeNickForAll = GameController.GetGlobalFlag(CHANGE_NICK_FOR_ALL_PROP);
        buttonChangeNick = GetChildButton("ButtonChangeNick");
        // Hidden by default; it is shown either directly below or later, when the inventory reply
        // contains a nick-change item.
        buttonChangeNick.gameObject.SetActive(false);

        if (gameClient.Player.UserVariables.TalsavikId == id)
        {
            buttonInvite.gameObject.SetActive(false);
            buttonChallenge.gameObject.SetActive(false);

            // Credits come from the local player, not from parameters, and are grouped, e.g.
            // 1234567 becomes 1,234,567 where the comma is the culture's group separator.
            credits.text = string.Format("{0:#,###0}", gameClient.Player.UserVariables.Credits);

            if (changeNickForAll)
            {
                var scene = GameController.GetCurrentScene();
                if (scene.IsLobby)
                {
                    buttonChangeNick.gameObject.SetActive(true);
                    buttonChangeNick.OnTouched = _ =>
                    {
                        OpenPopup<PopupChangeNick>(p =>
                        {
                            p.Init(-1);
                        });
                    };
                }
            }
            else
            {
                bool changeNickIsActive = GameController.GetGlobalFlag(CHANGE_NICK_IS_ACTIVE_PROP);
                if (changeNickIsActive)
                {
                    // Requests the local player's game-scope inventory; OnReceivedInventory then
                    // decides whether the button appears.
                    gameClient.RequestInventory(ItemScope.Game, null, (int)gameClient.GetPlayerTalsavikId());
                }
            }
        }
        else
        {
            // IsFriend also stores the matching entry in friend, which the handlers below depend
            // on.
            bool isFriend = IsFriend(id);
            if (isFriend)
            {
                // Online friends can be challenged by nickname; offline friends get an invitation
                // by platform id instead.
                if (friend.Online)
                {
                    buttonInvite.gameObject.SetActive(false);

                    buttonChallenge.OnTouched += _ =>
                        {
                            RequestChallenge(friend.Nickname);
                        };
                }
                else
                {
                    buttonChallenge.gameObject.SetActive(false);

                    buttonInvite.OnTouched += _ =>
                        {
                            RequestInvite(friend.PlatformId.ToString());
                        };
                }

                if (achievementsButton != null)
                {
                    // Parenting to the buy-coins button and setting local position (1,1,1) places
                    // the achievements button one unit off that button in its space. Restoring the
                    // parent keeps that world position, and the scale is then reset to one.
                    var parent = achievementsButton.transform.parent;
                    achievementsButton.transform.parent = buttonPlusCoins.transform;
                    achievementsButton.transform.localPosition = Vector3.one;
                    achievementsButton.transform.parent = parent;
                    achievementsButton.transform.localScale = Vector3.one;
                }
            }
            else
            {
                // Non-friends get only a challenge button, moved to the buy-coins button's world
                // position and using the name from parameters.
                buttonChallenge.transform.position = buttonPlusCoins.transform.position;

                buttonChallenge.OnTouched += _ =>
                    {
                        RequestChallenge(parameters.GetUtfString("n"));
                    };

                buttonInvite.gameObject.SetActive(false);
            }

            // Other players' profiles hide coin buying and drop the credits box. The experience
            // box moves into its place, and the name box widens to 504 units at its current
            // height.
            GameObject.Find("ButtonPlusCoins").SetActive(false);
            var box = GameObject.Find("CreditsBox");
            GameObject.Find("ExpBox").transform.position = box.transform.position;
            box.SetActive(false);
            var nameBox = GameObject.Find("NameBox").GetComponent<tk2dSlicedSprite>();
            if (nameBox != null)
            {
                nameBox.dimensions = new Vector2(504f, nameBox.dimensions.y);
            }

            var buttonInviteFriends = GetChildButton("ButtonInviteFriends");
            buttonInviteFriends.gameObject.SetActive(false);

            buttonPlusCoins.gameObject.SetActive(false);
        }

        // Without an achievements button, the buy-credits button is hidden and the buy-coins
        // button is centered at x = 0, keeping its y and z.
        if (achievementsButton == null)
        {
            buttonPlusCredits.gameObject.SetActive(false);

            buttonPlusCoins.gameObject.transform.position = new Vector3(0, buttonPlusCoins.gameObject.transform.position.y, buttonPlusCoins.gameObject.transform.position.z);
        }

        if (achievementsButton != null)
        {
            achievementsButton.OnTouched = _ =>
                {
                    gameClient.RequestAchievementList(id);
                };
        }

        // Both achievement buttons, when present, request the list for the displayed id, not the
        // local player's.
        var buttonPlusAchievements = GetChildButton("ButtonPlusAchievements");
        if (buttonPlusAchievements != null)
        {
            buttonPlusAchievements.OnTouched = _ =>
            {
                gameClient.RequestAchievementList(id);
            };
        }

        // The common statistics are filled last, for both own and other profiles.
        InitCommonInfo(id, parameters);
    }

    void RequestInvite(string _platformId)
    {
        GameController.Instance.FBController.SendInvitation(locales.Get("Facebook.Invitation"), new string[] { _platformId}, res => { });
    }

    void RequestChallenge(string _nickName)
    {
        GameController.Instance.Client.RequestInvite(_nickName);
    }

    /// <summary>
    /// Linear search over the local player's friends by id; on a match the entry is kept in friend,
    /// otherwise friend keeps its previous value.
    /// </summary>
    bool IsFriend(long _id)
    {
        var friends = gameClient.Player.Friends;
        foreach (var item in friends)
        {
            if (item.TalsavikId == _id)
            {
                friend = item;
                return true;
            }
        }

        return false;
    }

    void InitCommonInfo(long _id, SFSObject parameters)
    {
        long id = _id;

        userName.text = parameters.GetUtfString("n");

        // p holds experience at index 0 and level at index 1; a holds the two numbers formatted
        // into the achievements text; 0 is passed as the default for c and wc.
        long[] progress = parameters.GetLongArray("p");
        userLevel.text = progress[1].ToString();
        currentCoins.text = parameters.GetLong("c", 0).ToStringLocale();
        totalCoins.text = parameters.GetLong("wc", 0).ToStringLocale();
        experience.text = progress[0].ToStringLocale();

        int[] achievementsTotal = parameters.GetIntArray("a");
        achievements.text = locales.Get("PopupUserProfile.AchievementsAmount", achievementsTotal[0], achievementsTotal[1]);

        // g and wg share a layout: index 0 is games played, index 1 is wins.
        int[] weekGames = parameters.GetIntArray("wg");
        int[] lifetimeGames = parameters.GetIntArray("g");

        playedGames.text = lifetimeGames[0].ToStringLocale();
        wins.text = lifetimeGames[1].ToStringLocale();

        float conv1 = lifetimeGames[1];
        float conv2 = weekGames[1];

        // For video game id 3 the wins labels use the bingo texts and wins are divided by 3 before
        // the ratio. For example, 30 played and 12 wins give 0.4 normally, but 12 / 3 = 4 and 4 /
        // 30 ≈ 0.133 under id 3.
        switch (gameClient.IdVideoGame)
        {
            case 3:
                GetChildLabel("LabelWins").text = locales.Get("PopupBingoProfile.Wins");
                GetChildLabel("LabelWeeklyWins").text = locales.Get("PopupBingoProfile.Wins");
                conv1 = lifetimeGames[1] / 3f;
                conv2 = weekGames[1] / 3f;
                break;
            default:
                GetChildLabel("LabelWins").text = locales.Get("PopupUserProfile.Wins");
                GetChildLabel("LabelWeeklyWins").text = locales.Get("PopupUserProfile.Wins");
                break;
        }
        
        // The ratio falls back to 0 when no games were played, which avoids dividing by zero.
        float percent = lifetimeGames[0] >= 1 ? conv1 / lifetimeGames[0] : 0;
        victories.text = percent.Percentage();

        playedGamesWeekly.text = weekGames[0].ToStringLocale();
        winsWeekly.text = weekGames[1].ToStringLocale();
        // The weekly ratio drives the weekly victory label, the percentage label and the progress
        // bar's default progress.
        float percent2 = weekGames[0] >= 1 ? conv2 / weekGames[0] : 0;
        victoriesWeekly.text = percent2.Percentage();
        weeklyPercent.text = percent2.Percentage();
        spinBar.DefaultProgress = percent2;

        // The avatar is drawn on the Game popups layer, one sorting step below its renderer's
        // current order.
        userAvatar.InitImage(id, avatarScale, avatarScale, avatarRotation, avatarPosition, "Game popups", userAvatar.renderer.sortingOrder - 1);
    }
}
