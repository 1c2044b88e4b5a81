namespace TaldaRio {
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Sfs2X.Entities.Data;
    using TaldaRio.Extensions;

    /// <summary> Represents an item </summary>
    public class Item : SFSObjectWrapper<Item> {
        /// <summary> Currencies this item may be offered in </summary>
	    public List<CurrencyType> Currencies;

        private List<Benefit> benefitCache = null;

        /// <summary> Initializes an item without equipmentType </summary>
        /// <param name="obj">Data associated </param>
        public Item(object obj) : base(obj) {
            // Currencies starts empty, so GetBestCurrency uses the caller's preference until the
            // list is filled.
            EquipmentType = string.Empty;
            Currencies = new List<CurrencyType>();
        }

        /// <summary> Initializes an item </summary>
        /// <param name="obj">Data associated </param>
        /// <param name="equipmentType">The equipment type of this item</param>
        public Item(object obj, string equipmentType) : base(obj) {
            EquipmentType = equipmentType;
            Currencies = new List<CurrencyType>();
        }

        /// <summary> Converts a ItemScope enum to its int value </summary>
        /// <param name="scope">Enum to convert</param>
        /// <returns> The normally interpreted int value of ItemScope, or -1 if its an unknown scope</returns>
        public static int ToInt(ItemScope scope) {
            // These values must match ScopeFromInt so that scopes round-trip.
            switch (scope) {
                case ItemScope.Global:
                    return 0;
                case ItemScope.Lobby:
                    return 1;
                case ItemScope.Game:
                    return 2;
                default:
                    return -1;
            }
        }

        /// <summary> Converts an int into an ItemScope.  If the int doesn't match an enum, returns null. </summary>
        public static ItemScope? ScopeFromInt(int scope) {
            // Any number outside 0 to 2, including the -1 from ToInt, becomes null. Scope then
            // reads as unknown.
            switch (scope) {
                case 0:
                    return ItemScope.Global;
                case 1:
                    return ItemScope.Lobby;
                case 2:
                    return ItemScope.Game;
                default:
                    return null;
            }
        }
        #region Properties

        /// <summary> Gets the equipment type </summary>
        public string EquipmentType { get; private set; }

        /// <summary> Gets the ID of this item </summary>
        public int Id { get { return rawObj.GetInt("id", -1); } }

        /// <summary> Gets the title of this item </summary>
        public string Title { get { return rawObj.GetString("title", string.Empty); } }

        /// <summary> Gets the description of this item. </summary>
        public string Description { get { return rawObj.GetString("description", string.Empty); } }

        /// <summary> Gets the maximum times we can play with this item </summary>
        public long? MaxGames { get { return rawObj.GetLong("maxGames"); } }

        /// <summary> Gets the duration for this item </summary>
        public long? Duration { get { return rawObj.GetLong("duration"); } }

        /// <summary> Gets the cost in coins </summary>
        public int? CostCoins { get { return rawObj.GetInt("costCoins"); } }

        /// <summary> Gets the cost in credits </summary>
        public int? CostCredits { get { return rawObj.GetInt("costCredits"); } }

        /// <summary> Gets the discount percentage when purchasing as coins </summary>
        public int DiscountCoins { get { return rawObj.GetInt("discountCoins", 0); } }

        /// <summary> Gets the discount percentage when purchasing as credits </summary>
        public int DiscountCredits { get { return rawObj.GetInt("discountCredits", 0); } }

        /// <summary> Gets store graphic name </summary>
        public string StoreGraphic { get { return rawObj.GetString("storeGraphic"); } }

        /// <summary> Gets scope the item is used in </summary>
        public ItemScope? Scope { get { return rawObj.GetInt("scope", (int?)null).Then((i) => ScopeFromInt(i)); } }

        /// <summary> Gets a bool indicating if the item is equipable </summary>
        public bool IsEquipable { get { return rawObj.GetBool("equipable", false); } }

        /// <summary> Get this item's benefits</summary>
        public List<Benefit> Benefits {
            get {
                // Built once on first read and then reused, so later changes to the underlying
                // data do not show up in this list.
                if (benefitCache != null) { return benefitCache; }
                benefitCache = !rawObj.ContainsKey("benefits") ? new List<Benefit>() : SFSObjectWrapper<Benefit>.CreateFromArray(rawObj.GetSFSArray("benefits"));
                return benefitCache;
            }
        }

        /// <summary> Gets an array of strings where this item can be set </summary>
        public string[] EquipmentTypes { get { return (rawObj == null || !rawObj.ContainsKey("equipmentTypes")) ? new string[] { } : rawObj.GetUtfStringArray("equipmentTypes"); } }
        #endregion

        /// <summary> See: <see cref="Object.Equals(object)"/> </summary>
        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            // Equality uses only Id and the exact runtime type. Two items with the same id but
            // different EquipmentType are equal, and Currencies is ignored.
            return base.GetType() == obj.GetType() && Id == ((Item) obj).Id;
        }
        /// <summary> See <see cref="Object.GetHashCode"/> </summary>
        public override int GetHashCode() {
            // This must stay consistent with Equals, which also compares by Id. Items without an
            // id all hash to -1.
            return Id;
        }
        /// <summary> Gets the lowest currency type to buy this item with </summary>
        public CurrencyType GetLowestCurrency() {
            // Lifted nullable comparison: if either cost is null, the result is false and Credits
            // is returned. For example, coins 50 with credits unset gives Credits.
            return CostCoins <= CostCredits ? CurrencyType.Coins : CurrencyType.Credits;
        }
        /// <summary> Gets the cost of the item in a certain currency </summary>
        public long? GetCost(CurrencyType currency) { return currency != CurrencyType.Coins ? CostCredits : CostCoins; }
        /// <summary> Gets the best currency to be used to buy the item. </summary>
        public Pair<CurrencyType, long> GetBestCurrency(CurrencyType preferedCurrecncy) {
            if (GameClient.Instance != null && GameClient.Instance.Player != null) {
                var userv = GameClient.Instance.Player.UserVariables;
                // When the item lists currencies, the caller's preference is overridden by the
                // entry the player's index picks. GetTestANIndex receives the list count, so with
                // two currencies it picks index 0 or 1.
                if (Currencies != null && Currencies.Count > 0) { preferedCurrecncy = Currencies[userv.GetTestANIndex(Currencies.Count)]; }
                return GetBestCurrency(userv, preferedCurrecncy);
            }
            // Without a current player there is nothing to check against, so the preferred
            // currency is returned with its cost. A missing cost becomes 0.
            return new Pair<CurrencyType, long>(preferedCurrecncy, GetCost(preferedCurrecncy) ?? 0);
        }
        /// <summary> Gets the best currency to be used to buy the item. </summary>
        public Pair<CurrencyType, long> GetBestCurrency(UserVariables user, CurrencyType preferedCurrecncy) {
            var cost = GetCost(preferedCurrecncy) ?? 0;
            // If the player can afford neither currency, the preferred one is kept. The switch
            // happens only when the item is affordable some way but not in the preferred currency.
            if (!CanBuy() || user.HasEnoughCurrency(preferedCurrecncy, cost)) {
                return new Pair<CurrencyType, long>(preferedCurrecncy, cost);
            }
            // The fallback is the other currency. Its cost is not checked against the player's
            // balance here.
            var alt = CurrencyTypeConv.Inverse(preferedCurrecncy);
            return new Pair<CurrencyType, long>(alt, GetCost(alt) ?? 0);
        }
        /// <summary> Checks if this item can be bought with current players currencies </summary>
        public bool CanBuy() {
            return GameClient.Instance != null && GameClient.Instance.Player != null && CanBuy(GameClient.Instance.Player.UserVariables);
        }

        /// <summary> Checks if this item can be bought with current players currencies </summary>
        public bool CanBuy(UserVariables user) {
            // An unset cost never counts as affordable. Having enough of only one currency is
            // sufficient.
            return (CostCoins != null && user.Coins >= CostCoins.Value) || (CostCredits != null && user.Credits >= CostCredits.Value);
        }

        /// <summary> See <see cref="Object.ToString"/> </summary>
        public override string ToString() {
            // GetHashCode returns Id, so the id field prints the item id.
            return string.Format("<{0} id: {1}, type: {2}, costCoins: {3}, costCredist: {4}>", this.GetType(), GetHashCode(), EquipmentType, CostCoins, CostCredits);
        }
    }
}
