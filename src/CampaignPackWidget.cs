/*
 * Fills a campaign pack card from a server ISFSObject and wires its buy button to the store.
 * OnAwake caches the labels, looking for the description first on the parent Node and then on this
 * node, and hooks the node's post-death event to detach the purchase callback. Init sets the
 * title, description and image, and routes the "be" benefits into the coin label, the credit label
 * or up to three CampaignPackItemWidget children. It also writes the discount and the price
 * labels. The buy button passes OnPurchaseCompleted to StoreController.BeginPurchase and closes
 * the parent PopupCampaign.
 */
using System;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

public class CampaignPackWidget : Node
{
	protected tk2dTextMesh labelBand;
	protected tk2dTextMesh labelDiscount;
	protected tk2dTextMesh labelPrice;
	protected tk2dTextMesh labelBefore;
	protected tk2dTextMesh labelDiscountValue;
	
	protected tk2dTextMesh labelCoinsValue;
	protected tk2dTextMesh labelCreditsValue;
	protected tk2dTextMesh labelItemsDesc;
	protected tk2dTextMesh labelDescription;

	protected override void OnAwake ()
	{
		base.OnAwake ();
		
		// Once the node has died, OnPurchaseCompleted is removed from StoreController so a later
		// purchase result does not reach this widget.
		OnPostDie += (Node _) =>
		{
			CleanOnCompleted();
		};

		labelBand = GetChildLabel( "LabelBandText" );
		labelDiscount = GetChildLabel( "LabelDiscountValue" );
		labelPrice = GetChildLabel( "LabelPrice" );
		labelBefore = GetChildLabel( "LabelBeforeValue" );
		labelDiscountValue = GetChildLabel( "LabelDiscountValue" );
		labelCoinsValue = GetChildLabel( "LabelCoinsValue" );
		labelCreditsValue = GetChildLabel( "LabelCreditsValue" );
		labelItemsDesc = GetChildLabel( "LabelItemsDesc" );

		// description could located in parent
		Node parentDescription = transform.parent.GetComponent<Node>();
		// Unity's bool conversion is false when the parent has no Node component, so the lookup
		// falls through to this node's own children.
		if( parentDescription )
		{
			labelDescription = parentDescription.GetChildLabel( "LabelDescription" );
		}

		// check if description is in same depth
		if( labelDescription == null )
		{
			labelDescription = GetChildLabel( "LabelDescription" );
		}
	}
	
	void CleanOnCompleted()
	{
		// clean delegate
		if( StoreController.Instance != null )
		{
			// Removing a delegate that was never added leaves the invocation list unchanged, so
			// this is harmless if no purchase was started.
			StoreController.Instance.PurchaseCallback -= OnPurchaseCompleted;	
		}
	}
	
	void OnPurchaseCompleted( string result, StoreController.PaymentReceipt receipt )
	{
		Debug.Log( ":PURCHASE: starter pack => " + result );
		
		// Only a "completed" result closes the popup. The IsNull checks cover the case where the
		// widget or its parent was destroyed before the store answered.
		if( result == "completed" && !transform.IsNull() && !transform.parent.IsNull() )
		{
			transform.parent.GetComponent<PopupCampaign>().Map( (pop) => pop.Close( true ) );
		}
	}
	
	public void Init( ISFSObject pack )
	{
		// Buy button
		string paymentUid = pack.GetUtfString("paymentUid");
		// Assigning with = replaces any handler from an earlier Init. The lambda captures this
		// call's paymentUid.
		GetChildButton( "ButtonBuyPack" ).OnTouched = ( Button _ ) =>
		{
			// The popup is closed right after the purchase starts, without waiting for the result.
			StoreController.BeginPurchase( paymentUid, StoreController.PaymentSystem.Unibill, OnPurchaseCompleted, "PopupError.StarterPackBuy" );
			
			if( !transform.IsNull() && !transform.parent.IsNull() )
			{
				transform.parent.GetComponent<PopupCampaign>().Map( (pop) => pop.Close( true ) );
			}
		};

		labelBand.text = pack.GetString( "title", string.Empty );

		if( labelDescription )
		{
			labelDescription.text = pack.GetString( "description", string.Empty );
		}

		// Download image
		string imagePack = pack.GetString( "imagePack", string.Empty );
		if( !string.IsNullOrEmpty( imagePack ) )
		{
			DownloadImage( imagePack, transform.FindChild( "SpriteStarterImage" ).gameObject );
		}
		
		ISFSArray extras = pack.GetSFSArray( "be" );

		int itemsFills = 0;
		
		// Example: coins, credits and four items fill the coin label, the credit label and
		// SpriteItem1 to SpriteItem3, and the fourth item is skipped. If labelCoinsValue or
		// labelCreditsValue is missing, those benefits fall through to the item slots instead.
		for( int i = 0; i < extras.Size(); i++ )
		{
			ISFSObject benefit = extras.GetSFSObject( i );
			string detail = benefit.GetUtfString("de");
			if( detail.Equals("lobby.coins") && labelCoinsValue ){
				labelCoinsValue.text = benefit.GetInt( "int", 0 ).ToStringLocale();
				
			}else if( detail.Equals("lobby.credits") && labelCreditsValue ){
				labelCreditsValue.text = benefit.GetInt( "int", 0 ).ToStringLocale();
			}else if( itemsFills < 3 ){
				itemsFills++;
				CampaignPackItemWidget itemCamp =  GetChildWidget<CampaignPackItemWidget>( "SpriteItem" + itemsFills  );
				itemCamp.updateItem( benefit );
			}
			
		}
		
		if( labelItemsDesc ) {
			// With three item benefits the label reads "+3 extras". With none it reads "+0
			// extras".
			labelItemsDesc.text = "+" + itemsFills + " extras";	
		}
		
		short discount = pack.GetShort("discount");
		// A discount of 25 gives "-25%".
		labelDiscountValue.text = String.Concat("-", discount,"%");
		
		// Format price
		string productPrice = StoreController.GetProductPriceLabel( paymentUid );
		// When the store returns "??" for this product, the server's preformatted "formatPrice"
		// string is shown instead.
		if( productPrice.Equals( "??" ) )
		{
			productPrice = pack.GetUtfString("formatPrice");
		}
		labelPrice.text = productPrice;
		labelBefore.text = pack.GetUtfString("formatOldPrice");
	}
}
