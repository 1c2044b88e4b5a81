/*
 * Shows a user's profile picture as a child sprite of a button. The id-based InitImage builds a
 * picture URL from the game controller's host and game id and hands it to the URL-based InitImage.
 * That call stores the display parameters, starts a download, and builds, places and scales the
 * sprite inside the download callback. The stored id works as a token, so only the response for
 * the newest request replaces the picture. A flag set in OnDie stops callbacks that arrive after
 * the avatar has died.
 */
using System;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Object = UnityEngine.Object;

public class Avatar : Button
{
    static readonly string STATIC_PROFILE_IMAGE_SERVER_HOST = "https://game.example";

    public float AvatarSize;

    /// <summary>
    /// When false, InitImage disables the button instead of setting a touch handler that requests
    /// the user's profile.
    /// </summary>
    public bool Touchable = true;

    /// <summary>
    /// When non-zero, this replaces the position passed to InitImage as the picture's local
    /// position.
    /// </summary>
    public Vector2 AvatarImageOffset = Vector2.zero;

    /// <summary>
    /// Sprite built from the latest accepted download; DestroyPic removes it.
    /// </summary>
    SpriteRenderer fbPix;

    /// <summary>
    /// Id of the newest request; download callbacks compare their captured id against it to drop
    /// stale responses, and zero means no picture.
    /// </summary>
    private long talsavikId;
    /// <summary>
    /// Parameters of the last URL-based InitImage call, which IsSameImage compares to skip repeat
    /// requests.
    /// </summary>
    private float scale;
    private float scaleDefault;
    float rotation;
    Vector3 position;
    string sortingLayerName;
    int sortingOrder;

    /// <summary>
    /// Init image getting image from server
    /// </summary>
    /// <param name="scale"></param>
    /// <param name="rotation"></param>
    public void InitImage(long talsavikId, float scale, float scaleDefault, float rotation, Vector3 position, string sortingLayerName, int sortingOrder, Action<bool,GameObject> OnCompleted = null)
    {
        // A non-zero id with identical parameters repeats the last request, so nothing is
        // downloaded again; a zero id never takes this shortcut.
        if (talsavikId != 0 && IsSameImage(talsavikId, scale, scaleDefault, rotation, position, sortingLayerName, sortingOrder)) return;

        if (talsavikId != 0)
        {
            var videoGameId = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.IdVideoGame;
            // An AvatarSize of zero or less falls back to 150, which is sent as both width and
            // height (width=150&height=150) and later used as the target size for scaling.
            var imagesSize = AvatarSize > 0 ? AvatarSize : 150f;
            var url = string.Format("{0}/api/game/{1}/user/{2}/picture?width={3}&height={4}", GetBaseUrl(), videoGameId, talsavikId, imagesSize, imagesSize);
            InitImage(url, scale, scaleDefault, rotation, position, sortingLayerName, sortingOrder, imagesSize, talsavikId, OnCompleted);
        }
        else
        {
            // A zero id clears the stored id and removes the current picture, while the other
            // stored parameters stay as they were.
            this.talsavikId = 0;
            DestroyPic();
        }
    }

    public bool IsSameImage(long talsavikId, float scale, float scaleDefault, float rotation, Vector3 position, string sortingLayerName, int sortingOrder)
    {
        // Floats compare exactly, so any change in scale, default scale or rotation counts as a
        // different image.
        return this.talsavikId == talsavikId &&
                this.scale == scale &&
                this.scaleDefault == scaleDefault &&
                this.rotation == rotation &&
                this.position == position && 
                this.sortingLayerName == sortingLayerName &&
                this.sortingOrder == sortingOrder;
    }

    /// <summary>
    /// Init image by url inmediatly, used for profile and video views when getting the url from server
    /// </summary>
    /// <param name="url"></param>
    /// <param name="scale"></param>
    /// <param name="rotation"></param>
    public void InitImage(string url, float scale, float scaleDefault, float rotation, Vector3 position, string sortingLayerName, int sortingOrder, float imageSize, long talsavikId, Action<bool, GameObject> OnCompleted = null)
    {
        // These are stored before the download starts, so a later call overwrites this.talsavikId
        // and makes this request's response stale.
        this.talsavikId = talsavikId;
        this.scale = scale;
        this.scaleDefault = scaleDefault;
        this.rotation = rotation;
        this.position = position;
        this.sortingLayerName = sortingLayerName;
        this.sortingOrder = sortingOrder;


        if (Touchable)
            OnTouched = (t) =>
            {
                // Uses the talsavikId parameter captured when the handler was set, which is the id
                // of this call.
                gameClient.RequestUserProfile(talsavikId);
            };
        else
            Disabled = true;

        var dclient = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().DownloadController;

        // The callback returns the texture it built, or null when the avatar has died or no
        // texture was produced.
        dclient.Download(url, DownloadController.FileType.binary, DownloadController.CacheType.ApplicationLifeTimeMem, null, (success, data) =>

        {
            // OnDie sets this flag; once it is set, the callback returns before touching this
            // object.
            if (AlreadyDead)
                return null;

            // Only the response matching the newest id clears the old picture, so a slow response
            // for an earlier id leaves a newer picture in place; a failed download for the current
            // id still removes it.
            if (talsavikId == this.talsavikId)
                DestroyPic();


            Texture2D tex = null;

            if (success)
            {
                tex = Utils.LoadOrCastTexture(data);

                // A response for an older id is dropped, because a newer request has replaced
                // this.talsavikId.
                if (talsavikId == this.talsavikId && tex != null)
                {
                    fbPix = RenderUtils.CreateSpriteFromTexture(tex) as SpriteRenderer;

                    fbPix.transform.parent = transform;
					fbPix.transform.localPosition = new Vector3(position.x, position.y, position.z);

                    // OnCompleted runs after parenting and positioning but before scale, rotation,
                    // offset and sorting are applied.
                    if (OnCompleted != null) OnCompleted(fbPix.gameObject != null, fbPix.gameObject);

                    // Scales the sprite so its local size equals imageSize times scale; for
                    // example, imageSize 150, sprite bounds 1.5 wide and scale 0.5 give 150 / 1.5
                    // * 0.5 = 50.
                    var desiredScaleX = imageSize / fbPix.sprite.bounds.size.x * scale;
                    var desiredScaleY = imageSize / fbPix.sprite.bounds.size.y * scale;

                    fbPix.transform.localScale = new Vector3(desiredScaleX, desiredScaleY, 1);
                    fbPix.transform.localRotation = Quaternion.Euler(0, 0, rotation);

                    if (AvatarImageOffset != Vector2.zero)
                        fbPix.transform.localPosition = AvatarImageOffset;

                    fbPix.sortingLayerName = sortingLayerName;
                    fbPix.sortingOrder = sortingOrder;
                }
                else
                {
                    Debug.LogWarning(":avatar: Download successful but data was null");
                }
            }
            else
            {
                if (OnCompleted != null) OnCompleted(false, null);
                Debug.LogWarning(":avatar: Failed to download avatar");
            }

            return tex;
        });
    }

    string GetBaseUrl()
    {
        return PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().GameHost;
    }

    /// <summary>
    /// Set in OnDie and checked by pending download callbacks.
    /// </summary>
    bool AlreadyDead = false;
    protected override void OnDie()
    {
        base.OnDie();

        AlreadyDead = true;
    }


    public void SetBorderSprite(string spriteName)
    {
        // spriteNormal is the inherited normal-state sprite name, and UpdateState applies it.
        spriteNormal = spriteName;
        UpdateState();
    }

    public void DestroyPic()
    {
        // Both the GameObject and the renderer are destroyed; Unity defers this to the end of the
        // frame, after which fbPix compares equal to null.
        if (fbPix != null)
        {
            Object.Destroy(fbPix.gameObject);
            Object.Destroy(fbPix);
        }
    }
}
