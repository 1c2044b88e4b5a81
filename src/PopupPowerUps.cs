/*
 * Shows up to five power-up offers fetched from the server in two requests. Init wires the close
 * button and requests two equipment types. Each "store.itemsByEquipmentType" reply is handled by
 * OnReceivedItemsByEquipmentType, which filters and sorts the items and turns the cheapest into
 * widgets. The replies counter and the pos slot counter are shared by both replies, so widgets
 * fill slots Pos1, Pos2 and so on in the order the replies arrive.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;


public class PopupPowerUps : Popup
{
    public GameObject PowerUpWidget;

    public delegate void PowerUpTouchedDelegate(int id);
    public PowerUpTouchedDelegate OnPowerUpTouched;

    public List<GameObject> powerUps;
    /// <summary>
    /// Number of widgets made so far. It is also the index of the next free "Pos" slot, which is
    /// named one higher.
    /// </summary>
    private int pos = 0;
    /// <summary>
    /// Counts replies of any content, so it can tell when both requests have answered.
    /// </summary>
    private int replies = 0;

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        SubscribeToServerExtension("store.itemsByEquipmentType", OnReceivedItemsByEquipmentType);
    }

    private void OnReceivedItemsByEquipmentType(Sfs2X.Entities.Data.ISFSObject obj)
    {

        replies++;
        var equipment = obj.GetString("zone", string.Empty);
        var items = obj.GetArray("items");

        if (items != null && items.Count > 0)
        {
            var itemsList = new List<Sfs2X.Entities.Data.SFSObject>();
            foreach (Sfs2X.Entities.Data.SFSObject item in items)
            {
                // For the "coins" zone an item is kept only when one of its benefits has de equal
                // to "lobby.multiplicator.coins". Items from any other zone are all kept.
                if (equipment.Equals("coins"))
                {
                    var itemBenefits = item.GetArray("benefits");
                    if (itemBenefits != null)
                    {
                        foreach (Sfs2X.Entities.Data.SFSObject itemBen in itemBenefits)
                        {
                            string lk = itemBen.GetString("de");
                            if (lk.Equals("lobby.multiplicator.coins"))
                            {
                                itemsList.Add(item);                                
                            }
                        }
                    }
                }
                else
                {
                    itemsList.Add(item);
                }                   

            }

            // Sorts ascending by costCoins, and items with equal coin cost go by costCredits. For
            // example, (10 coins, 5 credits) comes before (10, 8), which comes before (20, 0).
            itemsList.Sort(delegate(Sfs2X.Entities.Data.SFSObject x, Sfs2X.Entities.Data.SFSObject y) {
                if (x.GetInt("costCoins") == y.GetInt("costCoins"))
                {
                    return x.GetInt("costCredits").CompareTo(y.GetInt("costCredits"));
                }
                else
                {
                    return x.GetInt("costCoins").CompareTo(y.GetInt("costCoins"));
                }

            });

            int maxLimit = 0;
            // The coins zone shows at most two items and any other zone at most three, which gives
            // five slots in all.
            if (equipment.Equals("coins"))
            {
                maxLimit = 2;
            }
            else
            {
                maxLimit = 3;
            }


            // Example: an exp reply with four items fills Pos1 to Pos3 and leaves pos at 3. A
            // coins reply that comes next fills Pos4 and Pos5.
            for (int i = 0; i < maxLimit && i < itemsList.Count; ++i)
            {
                int id = itemsList[i].GetInt("id");
                string title = itemsList[i].GetString("title", "title_NOT_FOUND");
                string description = itemsList[i].GetString("description", "description_NOT_FOUND");
                int coinsPrice = itemsList[i].GetInt("costCoins");
                int creditsPrice = itemsList[i].GetInt("costCredits");
                int discountCredits = itemsList[i].GetInt("discountCredits");
                int discountCoins = itemsList[i].GetInt("discountCoins");

                InstantiatePowerUpWidget(id, title, description, coinsPrice, creditsPrice, discountCoins, discountCredits);
            }
        }
        else if (replies == 2 && pos == 0)
        {
            // The popup closes when both requests have answered and neither brought an item.
            Close();
        }

    }

    public void Init()
    {
        var buttonClose = GetChildButton("ButtonClose");
        if (buttonClose)
        {
            buttonClose.OnTouched = delegate(Button _) 
            {
                Close();
            };
        }

        gameClient.RequestItemsByEquipmentType("pointsmultiplicator", "exp");
        gameClient.RequestItemsByEquipmentType("coinsmultiplicator", "coins");

    }

    private void InstantiatePowerUpWidget(int id, string title, string description, int coinsPrice, int creditsPrice, int discountCoins, int discountCredits)
    {
        // The widget is parented under slot "Pos" + (pos + 1) and placed at that slot's world X
        // and Y. The slot index is passed to the widget as well.
        var parentTransform = GetChildTransform("Pos" + (pos + 1));
        var powerUpWidgetGO = InstantiateObject(PowerUpWidget, parentTransform);
        powerUpWidgetGO.transform.position = new Vector2(parentTransform.position.x, parentTransform.position.y);

        var powerUpWidget = powerUpWidgetGO.GetComponent<PowerUpWidget>();
        powerUpWidget.Init(id, title, description, coinsPrice, creditsPrice, pos, discountCoins, discountCredits);

        powerUps.Add(powerUpWidgetGO);

        pos++;
    }
}
