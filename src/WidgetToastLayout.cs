/*
 * Fills one of three named sub-layouts under a toast from the toast's data, activating only that
 * layout. The constructor snapshots the toast's direct children, and OnlyShow later toggles them.
 * Each Init method finds its root by name, adds a Node if missing, reads child widgets by path,
 * and casts toast.Data to the matching type. toast.Data must therefore be set before the call.
 * Achievement and friend images load asynchronously, and their callbacks raise the loaded image
 * one sorting order above the toast.
 */
using System;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;
using Button = TaldaRio.Button;

public class WidgetToastLayout
{
    private const string MessageLayoutRoot = "LayoutMessage";
    private const string AchievementLayoutRoot = "LayoutAchievement";
    private const string FriendLayoutRoot = "LayoutFriend";

    private readonly Transform[] layouts;
    protected WidgetToast toast;

    public WidgetToastLayout(WidgetToast _toast)
    {
        toast = _toast;
        // Only direct children are captured, once, so children added later are not toggled by
        // OnlyShow.
        layouts = toast.transform.Children().ToArray();
    }

    public void InitAchievementLayout()
    {
        var achievement = toast.transform.Find(AchievementLayoutRoot).GetOrAddComponent<Node>();
        OnlyShow(achievement.transform);

        var achievementImage = achievement.GetGameObject("SpriteAchievement");
        var labelAchievementName = achievement.GetChildLabel("LabelAchievementName");

        var labelPoints = achievement.GetChildLabel("LeftPoints/SpritePointsLabelBg/LabelPoints");
        var labelCoins = achievement.GetChildLabel("RightCoins/SpriteCoinsLabelBg/LabelCoins");

        // The coins label is cleared and its group hidden until the download callback finds a coin
        // benefit.
        labelCoins.text = string.Empty;

        var RightCoins = achievement.GetChildTransform("RightCoins");
        RightCoins.SetActive(false);

        var data = toast.Data as AchievementToastData;

        Achievement achievementData = data.Achievement;
        // Title and points are written inside the callback, so they appear only once the download
        // callback runs, whatever completedWithNoErrors reports.
        toast.DownloadImage(achievementData.ImageUrl, achievementImage, DownloadController.CacheType.ExpireTime, null, default(Vector2), (completedWithNoErrors, go) =>
        {
            go.SetSortingLayer(toast.GetSortingLayer());
            go.SetSortingOrder(toast.GetSortingOrder() + 1);

            //Set Values
            labelAchievementName.text = achievementData.Title;

            // Concatenating string.Empty turns the points value into text.
            labelPoints.text = achievementData.Points + string.Empty;

            // If several benefits are coins, the last one's value is the one shown.
            for (int i = 0; i < achievementData.benefits.Length; i++)
            {
                if (achievementData.benefits[i].IsCoins())
                {
                    RightCoins.SetActive(true);
                    labelCoins.text = achievementData.benefits[i].GetValue().ToString();
                }
            }
        });
    }

    public void InitMessageLayout()
    {
        var message = toast.transform.Find(MessageLayoutRoot).GetOrAddComponent<Node>();
        OnlyShow(message.transform);

        var msgIcon = message.GetChildSprite("SpriteIcon");
        var msgTitle = message.GetChildLabel("LabelTitle");
        var msgMessage = message.GetChildLabel("LabelMessage");

        MessageToastData data = toast.Data as MessageToastData;

        // The icon name was built by MessageToastData, for example "ico-chat" for a chat message.
        msgIcon.SetSprite(data.IconName);
        msgTitle.text = data.Title;
        msgMessage.text = data.Message;
    }

    public void InitFriendLayout()
    {
        var friend = toast.transform.Find(FriendLayoutRoot).GetOrAddComponent<Node>();
        OnlyShow(friend.transform);

        var Avatar = friend.GetChildAvatar("Avatar");
        var label = friend.GetChildLabel("LabelFriendName");
        var button = friend.GetChildButton("ButtonProfile");
        var data = toast.Data as FriendToastData;

        label.text = data.friendNickname;
        tk2dSprite defaultAvatar = friend.GetChildSprite("DefaultAvatar");
        // Both scale arguments use the placeholder's x scale. The image is requested one order
        // below the avatar, and the placeholder is hidden when loading finishes, whether or not it
        // succeeded.
        Avatar.InitImage(data.friendId, defaultAvatar.scale.x, defaultAvatar.scale.x,
                defaultAvatar.transform.rotation.x, defaultAvatar.transform.localPosition, "Toasts", Avatar.GetSortingOrder() - 1, 
                        (success, img) =>
        {
            if (success)
            {
                //El avatar se descargó correctamente y modificaremos su orden de capa
                img.SetSortingLayer(toast.GetSortingLayer());
                img.SetSortingOrder(toast.GetSortingOrder() + 1);
            }
            defaultAvatar.gameObject.SetActive(false);
        });

        // This assignment replaces any earlier handler. Each touch searches the scene for a
        // GameClient and requests this friend's profile by id.
        button.OnTouched = (go) =>
        {
            GameClient gameClient = GameObject.FindObjectOfType<GameClient>();
            gameClient.RequestUserProfile(data.friendId, null);
        };
    }

    private void OnlyShow(Transform selected)
    {
        // Each child's active state is set to whether it is the selected layout, so every other
        // child is hidden.
        for (int i = 0, count = layouts.Count(); i < count; i++)
        {
            layouts[i].SetActive(layouts[i] == selected);
        }
    }

} //end class
