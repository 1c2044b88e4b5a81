/// <summary>
/// Specifies how the product behaves in terms of consumption.
/// </summary>
public enum PurchaseType {
	/// <summary>
	/// Consumable purchases are purchasable forever and may be used more than
	/// once on the client [e.g. coins]. The application is responsible
	/// for storing (and correctly updating) any consumable purchases-
	/// using the api. If a consumable purchase is restored from the store, your
	/// code should add additional [e.g. coins]. If a consumable purchase
	/// is refunded, your code should remove [e.g. coins].
	/// </summary>
	Consumable,
	
	/// <summary>
	/// Non-consumable purchases are purchased once only and cannot be consumed
	/// e.g. remove ads upgrade.
	/// </summary>
	NonConsumable,
	
	/// <summary>
	/// Subscriptions are subject to recurring payments. They may be deactivated
	/// if payment fails, through the fault of the user or if the user cancels.
	/// Check Purchase Receipt to discover whether or not a paid purchase is
	/// currently recurring.
	/// </summary>
	Subscription
};
