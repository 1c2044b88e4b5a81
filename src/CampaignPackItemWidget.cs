/*
 * Renders one benefit of a campaign pack by reading the benefit's "de" string and showing a coin
 * amount, a credit amount or a downloaded store graphic. The widget is scaled to zero in OnAwake,
 * and only the "lobby.item" branch scales it back to one.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

public class CampaignPackItemWidget : Node
{
	protected tk2dTextMesh labelValue;

	protected override void OnAwake ()
	{
		base.OnAwake ();
		labelValue = GetChildLabel( "LabelItemValue" );
		// Stays at zero scale until updateItem handles a "lobby.item" benefit.
		transform.localScale = Vector3.zero;
	}

	public void updateItem( ISFSObject benefit )
	{
		// Any "de" value other than the three handled below leaves the widget unchanged.
		string detail = benefit.GetUtfString("de");

		if( detail.Equals("lobby.coins"))
		{
			GetComponent<tk2dSprite>().SetSprite("campaign-item_coins");
			labelValue.text = benefit.GetInt( "int", 0 ).ToStringLocale();
			// Each channel is divided by 255 to fit Unity's 0 to 1 Color range.
			labelValue.color = new Color(252.0f/255.0f, 182.0f/255.0f, 105.0f/255.0f);

		}
		else if( detail.Equals("lobby.credits"))
		{
			GetComponent<tk2dSprite>().SetSprite("campaign-iItem_credits");
			labelValue.text = benefit.GetInt( "int", 0 ).ToStringLocale();
			labelValue.color = new Color(0.0f, 142.0f/255.0f, 223.0f/255.0f);

		}
		else if( detail.Equals("lobby.item"))
		{
			labelValue.text = string.Empty;
			
			ISFSObject item = benefit.GetSFSObject( "item" );
			
			string spriteImage = item.GetUtfString( "storeGraphic" );
			
			GameObject spriteItemGameObject = gameObject;
			
			spriteItemGameObject.transform.localScale = Vector3.one;
			
			// The object becomes a quad mesh before DownloadImage places the store graphic on it.
			RenderUtils.ConvertToQuadMesh( spriteItemGameObject, true );

			DownloadImage( spriteImage, spriteItemGameObject );
		}
	}
}
