/*
 * Wraps a server-sent SFS object that describes one benefit. UpdateObject reads the integer type
 * code and the description string from the raw object, and maps that string onto BenefitDesc.
 * GetValue then reads one typed field, picked by that type, and keeps it in a field. The typed
 * properties and the Is* checks build on GetValue and Description. Item-based benefits take their
 * texts from the wrapped Item, and all others take them from the raw object.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

public class Benefit : SFSObjectWrapper<Benefit>
{
    public enum BenefitTypeEnum
    {
        Unkown = -1,
        Graphic = 0,
        Action = 1,
        Int = 2,
        String = 3,
        Item = 4,
        Double = 5,
    }

    public enum BenefitDesc
    {
        Unkown = -1,
        LobbyBadge,
        LobbyMultiplicator,
        LobbyMultiplicatorCoins,
        LobbyMultiplicatorCredits,
        LobbyCoins,
        LobbyCredits,
        LobbyPoints,
        LobbyItem,
        LobbyChatPrivate,
        LobbyChatEmoticons,
        LobbyChatColor
    }

    private object value;

    public Benefit(object obj) : base(obj)
    {
    }

    public BenefitTypeEnum BenefitType { get; private set; }

    public BenefitDesc Description { get; private set; }

    public string DescriptionRaw
    {
        get { return rawObj.GetString("de", string.Empty); }
    }

    public override void UpdateObject(ISFSObject obj)
    {
        base.UpdateObject(obj);

        // A missing "t" key gives -1, which is Unkown. A code outside the named values, such as 7,
        // still casts to an unnamed enum value. For that value GetValue returns null and GetId
        // returns -1.
        BenefitType = (BenefitTypeEnum) rawObj.GetInt("t", -1);
        // Matching is case-insensitive; an unmatched string gives Unkown.
        switch (DescriptionRaw.ToLowerInvariant())
        {
            default:
                Description = BenefitDesc.Unkown;
                break;
            case "lobby.badge":
                Description = BenefitDesc.LobbyBadge;
                break;
            case "lobby.multiplicator":
                Description = BenefitDesc.LobbyMultiplicator;
                break;
            case "lobby.multiplicator.coins":
                Description = BenefitDesc.LobbyMultiplicatorCoins;
                break;
            case "lobby.multiplicator.credits":
                Description = BenefitDesc.LobbyMultiplicatorCredits;
                break;
            case "lobby.coins":
                Description = BenefitDesc.LobbyCoins;
                break;
            case "lobby.credits":
                Description = BenefitDesc.LobbyCredits;
                break;
            case "lobby.points":
                Description = BenefitDesc.LobbyPoints;
                break;
            case "lobby.item":
                Description = BenefitDesc.LobbyItem;
                break;
            case "lobby.chat.private":
                Description = BenefitDesc.LobbyChatPrivate;
                break;
            case "lobby.chat.emoticons":
                Description = BenefitDesc.LobbyChatEmoticons;
                break;
            case "lobby.chat.color":
                Description = BenefitDesc.LobbyChatColor;
                break;
        }
    }

    /// <summary>
    /// A getter of the benefit object
    /// </summary>
    /// <returns>The OBJ.</returns>
    public object GetValue()
    {
        // The read happens only while the cache is null. Action, Unkown and a null Item leave it
        // null, so those types repeat the lookup on every call.
        if (value == null)
        {
            switch (BenefitType)
            {
                case BenefitTypeEnum.Double:
                    value = rawObj.GetDouble("d", 0d);
                    break;
                case BenefitTypeEnum.Int:
                    value = rawObj.GetInt("int", 0);
                    break;
                case BenefitTypeEnum.String:
                    value = rawObj.GetString("str", string.Empty);
                    break;
                case BenefitTypeEnum.Graphic:
                    value = rawObj.GetString("g", string.Empty);
                    break;
                case BenefitTypeEnum.Item:
                    // The key "item" selects a nested object. Its result is cached only when
                    // CreateOrNull returns non-null.
                    value = Item.CreateOrNull(rawObj.GetObject("item", null));
                    break;
            }
        }

        return value;
    }

    public double DoubleValue
    {
        get { return Convert.ToDouble(GetValue()); }
    }

    public int IntValue
    {
        // A String benefit's text is parsed here, so "12" gives 12 and non-numeric text throws a
        // FormatException.
        get { return Convert.ToInt32(GetValue()); }
    }

    public string StringValue
    {
        // Convert.ToString gives an empty string for a null value.
        get { return Convert.ToString(GetValue()); }
    }

    public string GraphicValue
    {
        get { return Convert.ToString(GetValue()); }
    }

    public Item ItemValue
    {
        get { return GetValue() as Item; }
    }

    public int GetId()
    {
        // The types listed below read "id", and any other value, including Action and Unkown,
        // yields -1.
        switch (BenefitType)
        {
            case BenefitTypeEnum.Graphic:
            case BenefitTypeEnum.Int:
            case BenefitTypeEnum.String:
            case BenefitTypeEnum.Item:
            case BenefitTypeEnum.Double:
                return rawObj.GetInt("id");
            default:
                return -1;
        }
    }

    public bool IsCoins()
    {
        return Description == BenefitDesc.LobbyCoins;
    }

    public bool IsCredits()
    {
        return Description == BenefitDesc.LobbyCredits;
    }

    public bool IsPoints()
    {
        return Description == BenefitDesc.LobbyPoints;
    }

    public bool IsItem()
    {
        // Requiring a non-null ItemValue lets IsGiftcard, GetLocalText and GetLocalTitleText
        // dereference ItemValue without a further check.
        return Description == BenefitDesc.LobbyItem && ItemValue != null;
    }

    public bool IsChatColor()
    {
        return Description == BenefitDesc.LobbyChatColor;
    }

    public bool IsMultiplicator()
    {
        return Description == BenefitDesc.LobbyMultiplicator;
    }

    public bool IsMultiplicatorCoins()
    {
        return Description == BenefitDesc.LobbyMultiplicatorCoins;
    }

    public bool IsMultiplicatorCredits()
    {
        return Description == BenefitDesc.LobbyMultiplicatorCredits;
    }

    public bool IsGiftcard()
    {
        // The benefit counts as a gift card when any equipment type starts with "giftcard", such
        // as "giftcard-10".
        if (IsItem())
            return Array.FindIndex(ItemValue.EquipmentTypes, str => str.StartsWith("giftcard")) != -1;
        
        return false;
    }

    public string GetLocalText()
    {
        if (IsItem()) return ItemValue.Description;
        
        // Non-item benefits take their localized text from the "tr" key, or null when it is
        // absent.
        return rawObj.GetString("tr", null);
    }

    public string GetLocalTitleText()
    {
        if (IsItem()) return ItemValue.Title;

        // In all other cases we don't have a title at the moment
        return null;
    }

    public override string ToString()
    {
        // Calling GetValue here fills the cache as a side effect, so an Item benefit builds its
        // Item on first print.
        return "[" + Description + "] - [" + GetValue() + "]";
    }
}
