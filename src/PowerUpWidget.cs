/*
 * Runs one power-up entry in a store popup: the coin and credit prices with an optional percentage
 * discount, how many of the item the player owns, and buy and use buttons. Init builds the entry
 * from store data and subscribes ShowDescription to the popup's OnPowerUpTouched. Touching the
 * entry sends this object's instance ID through that delegate, so each subscribed entry grows its
 * own description box when the ID matches and shrinks it otherwise. The buy and use buttons send
 * requests through gameClient and then ask for the inventory. When the server pushes
 * "store.inventory", OnReceivedInventory replaces the client's inventory, hides the description
 * and recounts.
 */
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

/// <summary>
/// Miembro UI del RoomMenu, controla la informacion de los Power-ups
/// </summary>
public class PowerUpWidget : Widget
{
    tk2dTextMesh labelTitle;
    tk2dTextMesh labelAmount;
    tk2dSprite spriteAmount;
    tk2dSprite spriteCheck;
    tk2dSprite itemSprite;

    tk2dTextMesh descriptionTitle;
    tk2dTextMesh descriptionLabel;
    Transform descriptionBox;

    Button buyWithCreditsButton;
    Button buyWithCoinsButton;
    Button useButton;

    PopupPowerUps popupReference;

    /// <summary>
    /// Stays -1 until Init assigns the store ID; the inventory matching and the buy and use
    /// requests key on it.
    /// </summary>
    int idStore = -1;
    public int SortingOrderIncrement = 6;

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        SubscribeToServerExtension("store.inventory", OnReceivedInventory);
    }

    /// <summary>
    /// Event called when the server sends a inventory update
    /// </summary>
    /// <param name="obj">SFSObject from the server</param>
    void OnReceivedInventory(ISFSObject obj)
    {
        // Replaces the client-wide inventory object, which UpdateInfoWidget and UseItem both read.
        gameClient.PlayerInventory = new Inventory(obj);
        HideDescription();
        UpdateInfoWidget();
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        labelTitle = GetChildLabel("LabelTitle");
        labelAmount = GetChildLabel("LabelAmount");
        spriteCheck = GetChildSprite("SpriteCheck");
        itemSprite = GetComponent<tk2dSprite>();
        spriteAmount = GetChildSprite("SpriteAmount");

        descriptionBox = GetChildTransform("DescriptionBox");
        buyWithCoinsButton = GetChildButton("ButtonCoins");
        buyWithCreditsButton = GetChildButton("ButtonCredits");
        useButton = GetChildButton("ButtonUse");

        descriptionTitle = GetChildLabel("DescriptionTitle");
        descriptionLabel = GetChildLabel("LabelDescription");
       
        // The description box starts collapsed at zero scale, and ShowDescription grows it.
        descriptionBox.localScale = Vector2.zero;

        popupReference = GetWidget<PopupPowerUps>("PopupPowerUps");
    }

    /// <summary>
    /// Initialize the widget with certain Power-Up data
    /// </summary>
    /// <param name="_id">Power-up ID</param>
    /// <param name="title">Title text</param>
    /// <param name="description">description text</param>
    /// <param name="coinsPrice">price in coins</param>
    /// <param name="creditsPrice">price in credits</param>
    /// <param name="pos">id position in this widget</param>
    public void Init(int _id, string title, string description, int coinsPrice, int creditsPrice, int pos, int discountCoins, int discountCredits)
    {
        idStore = _id;
        descriptionTitle.text = title;
        descriptionLabel.text = description;
        float discountApplyCredits = 0;
        float discountApplyCoints = 0;
        float finalCog = 0;
        float finalCash = 0;
        if (discountCoins > 0)
        {
            // The discount is a percentage of the price, rounded. The int product is divided by
            // 100f: price 200 at 15% gives 3000 / 100 = 30 off, which shows 170.
            discountApplyCoints = Mathf.Round(discountCoins * coinsPrice / 100f);
            finalCog = coinsPrice - discountApplyCoints;
            // The original-price label is filled only when there is a discount; otherwise it is
            // deactivated.
            GetChildLabel("LabelOriginalPriceCoins").text = coinsPrice.ToString();
        }
        else
        {
            finalCog = coinsPrice;
            GetChildGameObject("LabelOriginalPriceCoins").SetActive(false);
        }

        if (discountCredits > 0)
        {
            discountApplyCredits = Mathf.Round(discountCredits * creditsPrice / 100f);
            finalCash = creditsPrice - discountApplyCredits;
            GetChildLabel("LabelOriginalPriceCredits").text = creditsPrice.ToString();
        }
        else
        {
            finalCash = creditsPrice;
            GetChildGameObject("LabelOriginalPriceCredits").SetActive(false);
        }
        GetChildLabel("LabelCoins").text = Mathf.Round(finalCog).ToString();
        GetChildLabel("LabelCredits").text = Mathf.Round(finalCash).ToString();
        // pos picks the item icon. Values outside 0 to 4 leave the sprite as it was.
        switch (pos)
        {
            case 0:
                itemSprite.SetSprite("exp3p");
                break;
            case 1:
                itemSprite.SetSprite("exp10p");
                break;
            case 2:
                itemSprite.SetSprite("exp25p");
                break;
            case 3:
                itemSprite.SetSprite("coins6h");
                break;
            case 4:
                itemSprite.SetSprite("coins5d");
                break;
        }
            
        // Handlers are assigned with "=", not added, so calling Init again replaces them instead
        // of stacking them.
        Button button = gameObject.GetOrAddComponent<Button>();
        button.OnTouched = _ =>
        {
            // Stops this node's running actions, then reports its instance ID so the popup can
            // tell which entry was touched.
            StopAllActions();
            popupReference.OnPowerUpTouched(gameObject.GetInstanceID());
        };

        buyWithCoinsButton.OnTouched = _ =>
        {
            gameClient.RequestStoreBuy(idStore, CurrencyType.Coins);
            // The inventory is requested right after the purchase so that the owned amount can
            // refresh.
            gameClient.RequestInventory(ItemScope.Game, null, (int)gameClient.GetPlayerTalsavikId());
        };

        buyWithCreditsButton.OnTouched = _ =>
        {
            gameClient.RequestStoreBuy(idStore, CurrencyType.Credits);
            gameClient.RequestInventory(ItemScope.Game, null, (int)gameClient.GetPlayerTalsavikId());
        };

        useButton.OnTouched = _ => 
        {
            UseItem(idStore);
            gameClient.RequestInventory(ItemScope.Game, null, (int)gameClient.GetPlayerTalsavikId());
        };

        // With no positive coin price, the coin button is hidden and the credit button moves to
        // (0, -170, 0).
        if (coinsPrice <= 0)
        {
            buyWithCoinsButton.gameObject.SetActive(false);
            buyWithCreditsButton.gameObject.transform.localPosition = new Vector3(0, -170, 0);
        }
        labelTitle.text = title;

        // Each entry's description box draws pos * 6 sorting steps higher, so pos 3 adds 18 and
        // later entries' boxes layer over earlier ones.
        descriptionBox.gameObject.IncSortingOrderRecursively(pos * SortingOrderIncrement);

        UpdateInfoWidget();

        // Removing the handler before adding it keeps exactly one subscription from this widget,
        // even when Init runs more than once.
        popupReference.OnPowerUpTouched -= ShowDescription;
        popupReference.OnPowerUpTouched += ShowDescription;
    }
    /// <summary>
    /// Hides the powerUp description in the popup
    /// </summary>
    private void HideDescription()
    {
        // Shrinks the description box to scale 0 over 0.2 seconds with an elastic-in curve.
        var hideAnimation = new NodeActionScaleTo(0.2f, 0f);
        hideAnimation.Interpolator = new Interpolator.ElasticIn(1);
        descriptionBox.gameObject.GetComponent<Node>().RunAction(hideAnimation);
    }

    /// <summary>
    /// Shows the description of this power Up
    /// </summary>
    /// <param name="id"></param>
    private void ShowDescription(int id)
    {
        // A matching ID grows the box to 1.2 over 0.6 seconds; every other subscribed entry
        // shrinks its box, so only the touched one stays open.
        if (id == gameObject.GetInstanceID())
        {
            var hideAnimation = new NodeActionScaleTo(0.6f, 1.2f);
            hideAnimation.Interpolator = new Interpolator.ElasticOut(1);
            descriptionBox.gameObject.GetComponent<Node>().RunAction(hideAnimation);
        }
        else
        {
            HideDescription();
        }
    }
    /// <summary>
    /// Update the power-up amount
    /// </summary>
    void UpdateInfoWidget()
    {
        //foreach the items of the inventory if it has 1 and is being used  check
        //otherwise upodate amount
        int amount = 0;
        // Starts from "not in use, usable", and the inventory scan then narrows it down.
        spriteCheck.gameObject.SetActive(false);
        useButton.gameObject.SetActive(true);
        // Each matching inventory entry counts as one. Any entry in use shows the check and hides
        // Use, and any entry that cannot be used also hides Use. For example, two entries with one
        // in use gives "2", a green badge, the check and no Use button.
        foreach (InventoryItem item in gameClient.PlayerInventory.Items)
        {
            if(item.Item.Id == idStore)
            {
                if(item.IsBeingUsed)
                {
                    spriteCheck.gameObject.SetActive(true);
                    useButton.gameObject.SetActive(false);
                }
                amount++;
                if (!item.CanBeUsed)
                {
                    useButton.gameObject.SetActive(false);
                }
            }
        }
        labelAmount.text = amount.ToString();
        if (amount>0)
        {
            spriteAmount.SetSprite("num-items_verde");
        }
        else
        {
            spriteAmount.SetSprite("num-items_rojo");
            // With nothing owned, the badge turns red and Use is hidden no matter what the scan
            // found.
            useButton.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// When you touch a used button, the server is notified to use that item
    /// </summary>
    /// <param name="id">id of the item that is going to be used</param>
    void UseItem(int id)
    {
        // Sends a use request for the first matching entry that can be used, passing that entry's
        // own Id rather than the store ID. If no entry matches, nothing is sent.
        foreach (InventoryItem item in gameClient.PlayerInventory.Items)
        {
            if (item.Item.Id == id && item.CanBeUsed)
            {
                gameClient.RequestStoreUse(item.Id, 0);
                return;
            }
        }
    }
}
