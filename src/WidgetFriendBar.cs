/*
 * Fills one friend row from a FriendExtract: the name labels, the Facebook and favourite icons,
 * and the avatar image, then lays out the child grids again. Init relies on the child references
 * that OnAwake finds by name.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class WidgetFriendBar : Button
{
    /// <summary>
    /// Shown when the user has neither a real name nor a nickname.
    /// </summary>
    private readonly string placeholderName = "JohnCena";

    private tk2dTextMesh labelRealName;
    private tk2dTextMesh labelNickname;
    private tk2dTextMesh labelGameName;

    private tk2dSprite spriteFacebook;
    private tk2dSprite spriteFavourite;
    private tk2dSprite spriteGame;
    
    private Avatar avatar;

    private GridLayout gridBottom;
    private GridLayout gridNick;
    private GridLayout gridPlaying;

    public Transform nextPosition {get; private set;}
    public FriendExtract friendInfo {get; private set;}

    protected override void OnAwake()
    {
        base.OnAwake();

        nextPosition = GetTransform("NextPosition");

        labelRealName = GetChildLabel("LabelRealName");
        labelNickname = GetChildLabel("LabelNickname");
        labelGameName = GetChildLabel("LabelGameName");

        spriteFacebook = GetChildSprite("SpriteFacebook");
        spriteFavourite = GetChildSprite("SpriteFavourite");
        spriteGame = GetChildSprite("SpriteGame");

        gridBottom = GetChildTransform("GridBottom").GetComponent<GridLayout>();
        gridNick = GetChildTransform("GridNick").GetComponent<GridLayout>();
        gridPlaying = GetChildTransform("GridPlaying").GetComponent<GridLayout>();
        
        avatar = GetChildAvatar("Avatar");
    }

    public void Init(FriendExtract friend)
    {
        // Kept so the code below can decide whether the avatar must be reloaded.
        FriendExtract oldFriend = friendInfo;
        friendInfo = friend;

        // Green when the extract has a Server entry, red when it is null.
        labelRealName.color = friendInfo.Server != null ? Color.green : Color.red;

        UserFriend relationship = friendInfo.Relationship;
        // Falls back from real name to nickname to the placeholder.
        labelRealName.text = relationship.User.RealName ?? relationship.User.Nickname ?? placeholderName;
        labelNickname.text = relationship.User.Nickname ?? placeholderName;

        // A real name hides the nickname label and shows the Facebook icon instead.
        bool hasRealName = relationship.User.RealName != null;
        labelNickname.SetActive(!hasRealName);
        spriteFacebook.SetActive(hasRealName);

        spriteFavourite.SetActive(relationship.Favourite);

        // The grids are laid out again after the labels and icons above change.
        gridPlaying.Layout();
        gridNick.Layout();
        gridBottom.Layout();

        // Reloads the avatar only on the first Init or when the user id changes, so refreshing the
        // same friend keeps the loaded image.
        if(oldFriend == null || oldFriend.Relationship.User.Id != friendInfo.Relationship.User.Id)
        {
            tk2dSprite def = GetChildSprite("DefaultAvatar");
            // The avatar's scale is the placeholder's scale times this ratio, so a scale of 1.5
            // gives 0.99. Its sorting order is one above the placeholder's.
            float ratio = 0.66f;
            avatar.InitImage(relationship.User.Id, def.scale.x * ratio,
                                                            def.scale.y * ratio, 0,
                                                            def.transform.localPosition,
                                                            def.GetSortingLayer(),
                                                            def.GetSortingOrder() + 1);
        }
    }
}
