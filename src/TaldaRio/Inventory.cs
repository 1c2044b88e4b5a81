/*
 * Wraps server data objects that describe a player's inventory. Inventory reads the item array,
 * request id and optional scope on each UpdateObject. InventoryItem reads each field straight from
 * its raw object, with defaults when a key is absent.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

namespace TaldaRio
{
	public class Inventory : SFSObjectWrapper<Inventory>
	{
		public List<InventoryItem> Items { get; private set; }
		public int? RequestId { get; private set; }
		public ItemScope? Scope { get; private set; }
		
		public Inventory(object obj) : base(obj) {}

		public override void UpdateObject(ISFSObject obj)
		{
			base.UpdateObject (obj);
			Items = obj.GetArray("inventory").NullChain(a => InventoryItem.CreateFromArray(a));
			RequestId = obj.GetInt("c");
			// The null default lets Scope stay null when "s" is absent; a present int is converted
			// through Item.ScopeFromInt.
			Scope = obj.GetInt("s", (int?)null).Then(i => Item.ScopeFromInt(i));
		}
	}

	public class InventoryItem : SFSObjectWrapper<InventoryItem>
	{
		private Item itemCache;
		
		public InventoryItem(object obj) : base(obj) {}

		public long Id { get { return rawObj.GetLong("id", -1); } }
		public int Order { get { return rawObj.GetInt("order", -1); } }
		public long? Duration { get { return rawObj.GetLong("duration"); } }
		public int? RemainingUses { get { return rawObj.GetInt("remainingUses"); } }
		public bool CanBeUsed { get { return rawObj.GetBool("canBeUsed", false); } }
		public bool IsBeingUsed { get { return rawObj.GetBool("isBeingUsed", false); } }
		public Item Item {
			get {
				if (itemCache != null)
					return itemCache;
				// The wrapped Item is built on first access and reused afterwards; a null result
				// is not cached, so the next access tries again.
				itemCache = rawObj.GetObject("item").NullChain(item => new Item(item));
				return itemCache;
			}
		}

		/// <summary>
		/// Two items are equal when they have the same runtime type and the same Id, so two
		/// separate wrappers for one id compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (System.Object.ReferenceEquals(null, obj))
				return false;
			if (System.Object.ReferenceEquals(this, obj))
				return true;
			return obj.GetType() == GetType() && Id == ((InventoryItem)obj).Id;
		}

		public override int GetHashCode()
		{
			// The cast keeps the low 32 bits of Id, so Id 4294967297 hashes to 1; equal ids always
			// hash equally, which keeps this consistent with Equals.
			return (int)Id;
		}

		public static bool operator ==(InventoryItem a, InventoryItem b)
		{
			// The reference check covers the case where both sides are null; a null left side with
			// a non-null right side gives false without calling Equals.
			return System.Object.ReferenceEquals(a, b) || (!System.Object.ReferenceEquals(a, null) && a.Equals (b));
		}

		public static bool operator !=(InventoryItem a, InventoryItem b)
		{
			return !(a == b);
		}
	}
}
