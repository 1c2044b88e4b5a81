/*
 * Fills a friend card with a level, a nickname and an avatar, taken either from a Friend or from
 * raw values.
 */
using TaldaRio;
using UnityEngine;

public class WelcomeFriendWidget : Node
{
    private tk2dTextMesh   labelLevel;
    private tk2dTextMesh   labelName;
    private Avatar         avatar;

    public WelcomeFriendWidget() { }

    /// <summary>
    /// Child widgets are bound here, so either Init overload works only after awake.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();

        labelLevel  = GetChildLabel("LabelLevel");
        labelName   = GetChildLabel("LabelName");

        avatar      = GetChildAvatar("Avatar");
    }

    /// <summary>
    /// A null friend leaves the card unchanged.
    /// </summary>
    public void Init(Friend friend = null)
    {
        if(friend != null)
        {
            labelLevel.text = friend.Level.ToString();
            labelName.text  = friend.Nickname.ToString();

            // Draws the avatar at 0.66 scale in the "Game popups" layer, one sorting step beneath
            // the Frame sprite; the other overload places it the same way.
            avatar.InitImage(friend.TalsavikId, 0.66f, 0.66f, 0f, new Vector3(5, -7.5f, 0), "Game popups", this.GetChildSprite("Frame").SortingOrder - 1);
        }
    }

    public void Init(int level, string nick, long id)
    {
        labelLevel.text = level.ToString();
        labelName.text  = nick.ToString();

        avatar.InitImage(id, 0.66f, 0.66f, 0f, new Vector3(5, -7.5f, 0), "Game popups", this.GetChildSprite("Frame").SortingOrder - 1);
    }
}
