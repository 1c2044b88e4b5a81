// Stand-in for the Unibill in-app purchase library (Unibiller, PurchasableItem, PurchaseEvent): no store is reached and
// nothing is paid. Initialise raises onBillerReady; items are those of the cached Unibill configuration the game stores in
// PlayerPrefs ("purchasableItems": { "<id>": { "localizedPriceString" or "price": ... } }); every purchase fails (unpaid).
// Only a test's own call to CompleteNextPurchaseForTest makes the next purchase complete.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

public class PurchasableItem
{
    public PurchasableItem(string id, string localizedPriceString)
    {
        Id = id;
        this.localizedPriceString = localizedPriceString;
    }

    public string Id { get; private set; }

    public string localizedPriceString { get; private set; }
}

public class PurchaseEvent
{
    public PurchaseEvent(PurchasableItem purchasedItem, string receipt)
    {
        PurchasedItem = purchasedItem;
        Receipt = receipt;
    }

    public PurchasableItem PurchasedItem { get; private set; }

    public string Receipt { get; private set; }
}

public static class Unibiller
{
    private const string CachedConfigKey = "com.outlinegames.unibill.cached.config";

    private static readonly Dictionary<string, PurchasableItem> items = new Dictionary<string, PurchasableItem>();
    private static string nextTestReceipt;

    public static event Action<UnibillState> onBillerReady;

    public static event Action<PurchaseEvent> onPurchaseCompleteEvent;

    public static event Action<PurchasableItem> onPurchaseFailed;

    /// <summary>
    /// This stub never raises it, since no store dialog exists to cancel; Unibill raises it when
    /// the user cancels a purchase.
    /// </summary>
    public static event Action<PurchasableItem> onPurchaseCancelled;

    /// <summary>
    /// Reaches no store and raises onBillerReady before returning, unlike Unibill, which reports
    /// readiness once the platform billing service has initialised.
    /// </summary>
    public static void Initialise()
    {
        items.Clear();
        UnibillState state = LoadItems(UnityEngine.PlayerPrefs.GetString(CachedConfigKey, string.Empty))
            ? UnibillState.SUCCESS : UnibillState.SUCCESS_WITH_ERRORS;
        if (onBillerReady != null)
        {
            onBillerReady(state);
        }
    }

    public static PurchasableItem GetPurchasableItemById(string itemId)
    {
        PurchasableItem item;
        return itemId != null && items.TryGetValue(itemId, out item) ? item : null;
    }

    public static void initiatePurchase(string itemId)
    {
        PurchasableItem item = GetPurchasableItemById(itemId);
        if (item == null)
        {
            if (onPurchaseFailed != null)
            {
                onPurchaseFailed(new PurchasableItem(itemId, string.Empty));
            }
            return;
        }
        if (nextTestReceipt != null)
        {
            string receipt = nextTestReceipt;
            nextTestReceipt = null;
            if (onPurchaseCompleteEvent != null)
            {
                // The receipt is whatever the test passed in, not one issued by a store.
                onPurchaseCompleteEvent(new PurchaseEvent(item, receipt));
            }
            return;
        }
        // No store: the purchase is not paid.
        if (onPurchaseFailed != null)
        {
            onPurchaseFailed(item);
        }
    }

    // For tests only: the next purchase of a known item completes with this receipt. Nothing else calls it.
    public static void CompleteNextPurchaseForTest(string receipt)
    {
        nextTestReceipt = receipt;
    }

    private static bool LoadItems(string config)
    {
        if (string.IsNullOrEmpty(config))
        {
            return false;
        }
        try
        {
            using (JsonDocument document = JsonDocument.Parse(config, new JsonDocumentOptions { AllowTrailingCommas = true }))
            {
                JsonElement purchasableItems;
                if (document.RootElement.ValueKind != JsonValueKind.Object
                    || !document.RootElement.TryGetProperty("purchasableItems", out purchasableItems)
                    || purchasableItems.ValueKind != JsonValueKind.Object)
                {
                    return false;
                }
                foreach (JsonProperty entry in purchasableItems.EnumerateObject())
                {
                    items[entry.Name] = new PurchasableItem(entry.Name, PriceOf(entry.Value));
                }
                return true;
            }
        }
        catch (JsonException)
        {
            return false;
        }
    }

    private static string PriceOf(JsonElement item)
    {
        if (item.ValueKind != JsonValueKind.Object)
        {
            return string.Empty;
        }
        foreach (string key in new[] { "localizedPriceString", "price" })
        {
            JsonElement value;
            if (item.TryGetProperty(key, out value))
            {
                if (value.ValueKind == JsonValueKind.String)
                {
                    return value.GetString();
                }
                if (value.ValueKind == JsonValueKind.Number)
                {
                    return value.GetDecimal().ToString(CultureInfo.InvariantCulture);
                }
            }
        }
        return string.Empty;
    }
}
