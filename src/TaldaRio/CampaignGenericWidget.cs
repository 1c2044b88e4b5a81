/*
 * Shows one generic campaign inside a PopupCampaign parent: a title band, a description and an
 * optional downloaded image, each hidden when its text is empty. Init reads the campaign's "a"
 * object to choose a CampaignDestination, then checks "extraInfo". The values "changenickname" and
 * "changenicknamevip", in any case, switch to the nickname layout with its accept, more info and
 * change-name buttons. Any other value wires the accept button to MoveToDestination.
 * MoveToDestination starts the request or opens the screen for the destination, then closes the
 * parent popup.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
	public class CampaignGenericWidget : Node
	{
		Button buttonSelect;
		
		tk2dTextMesh labelTitle;
		
		tk2dTextMesh labelDescription;
		
		tk2dSprite spriteBand;
		
		GameObject genericLayout;
		
		GameObject changeNicknameLayout;
		
		Button moreInfoButton;

		Button acceptNameButton;

		Button changeNameButton;

		tk2dTextMesh labelUserName;
		
		#region 	Contents
		
		private ISFSObject campaign;
		private ISFSObject campaignData;
		private CampaignDestination destination;
		#endregion
		
		protected override void OnAwake ()
		{
			base.OnAwake ();
			
			labelTitle = GetChildLabel( "LabelTitle" );
			labelDescription = GetChildLabel( "LabelDescription" );
			spriteBand = GetChildSprite( "SpriteBand" );

			changeNicknameLayout = GetChildGameObject( "ChangeNicknameLayout" );
			genericLayout = GetChildGameObject( "GenericLayout" );
		}
		
		public void Init(ISFSObject campaign, string title, string message, string img )
		{
			this.campaign = campaign;
			changeNicknameLayout.SetActive( false );

			// An empty or null title hides the band, and the label text is only set when the band
			// is active.
			spriteBand.SetActive( !string.IsNullOrEmpty( title ) );
			if( spriteBand.IsActive() )
			{
				labelTitle.text = title;
			}

			labelDescription.SetActive( !string.IsNullOrEmpty( message ) );
			if( labelDescription.IsActive() )
			{
				labelDescription.text = message;
			}

			// Download image
			if( !string.IsNullOrEmpty( img ) )
			{
				DownloadImage( img, transform.FindChild( "SpriteCampaignImage" ).gameObject );
			}
			
			// Resolve campaign destination
			campaignData = this.campaign.GetSFSObject( "a" );
			// A missing "a" object or a missing "d" key gives UNKNOWN. Otherwise the byte is cast
			// straight to the enum, so 12 maps to PLAY.
			destination = ( campaignData != null && campaignData.ContainsKey( "d" ) ? (CampaignDestination) campaignData.GetByte( "d" ) : CampaignDestination.UNKNOWN );

			// A missing extraInfo becomes an empty string, which leads to the generic layout.
			string tag = campaign.GetString( "extraInfo", string.Empty );
				
			// Lowercased so the two nickname tags match in any case.
			tag = tag.ToLower();
			if(tag.Equals("changenickname") || tag.Equals("changenicknamevip"))
			{
				changeNicknameLayout.SetActive( true );
				genericLayout.SetActive( false );
				labelUserName = GetChildLabel( "LabelUserName" );
				moreInfoButton = GetChildButton( "ButtonMoreInfo" );
				acceptNameButton = GetChildButton( "ButtonAcceptName" );
				changeNameButton = GetChildButton( "ButtonChangeName" );

				labelUserName.text =  gameClient.Player.UserVariables.NickName;

				acceptNameButton.OnTouched = ( Button _ ) =>
				{
					transform.parent.GetComponent<PopupCampaign>().Close( true );
				};
				

				moreInfoButton.OnTouched = ( Button _ ) =>
				{
					// The "url" is read from the campaign data at press time and opened only when
					// it is non-empty.
					string url = campaignData == null ? string.Empty : campaignData.GetString( "url", string.Empty );
					if( !string.IsNullOrEmpty( url ) )
						Application.OpenURL( url );
				};
				

				changeNameButton.OnTouched = ( Button _ ) =>
				{
					OpenPopup<PopupChangeNick> ((PopupChangeNick p) =>
					                            {
						p.Init( -1 );
					});
					// The nick popup is requested before the campaign popup closes.
					transform.parent.GetComponent<PopupCampaign>().Close( true );
				};

				// The plain tag hides change-name and moves accept and more info to two virtual
				// marker positions. The VIP tag keeps all three buttons where they are.
				if( tag.Equals("changenickname") )
				{
					changeNameButton.gameObject.SetActive( false );
					Vector3 posAccept = GetChildGameObject( "AcceptButtonVirtualPos" ).transform.localPosition;
					Vector3 posMoreInfo = GetChildGameObject( "MoreInfoButtonVirtualPos" ).transform.localPosition;
					acceptNameButton.transform.localPosition = posAccept;
					moreInfoButton.transform.localPosition = posMoreInfo;
				}
			}
			else
			{
				buttonSelect = GetChildButton( "ButtonAccept" );
				buttonSelect.OnTouched = (Button _) =>
				{
					MoveToDestination( tag );
				};
			}
		}

		private void MoveToDestination( string tag = "" )
		{
			// STORE, MYITEMS, LIKE, SUBSCRIBE, SHARE_CUSTOM and UNKNOWN have no case here, so for
			// them the popup just closes.
			switch( destination )
			{
				
			case CampaignDestination.PLAY:
				GameClient.Instance.RequestPlayNow( string.Empty );
				break;
				
			case CampaignDestination.COINS:
				GameClient.Instance.RequestCurrencyPacks( 0 );
				break;
				
			case CampaignDestination.CREDITS:
				GameClient.Instance.RequestCurrencyPacks( 1 );
				break;
				
			case CampaignDestination.SHARE:
				FacebookController.ShareStandard( null );
				break;
				
			case CampaignDestination.URL:
				string url = campaignData == null ? string.Empty : campaignData.GetString( "url", string.Empty );
				if( !string.IsNullOrEmpty( url ) )
					Application.OpenURL( url );
				break;
				
			case CampaignDestination.INVITE:
				OpenPopup<PopupInviteFriends>( (PopupInviteFriends p) => 
				                              {
					p.Init( null, null, null, null );
				});
				break;
				
			case CampaignDestination.HELP:
				Application.OpenURL( Locales.GetInstance().Get("game.url_help"));
				break;
				
			case CampaignDestination.ACHIEVEMENT:
				GameClient.Instance.RequestAchievementList( GameClient.Instance.IdUser );
				break;
				
			case CampaignDestination.RANK:
				GameClient.Instance.RequestRanking();
				break;
			}
			
			// Runs after every case, so pressing accept in the generic layout always closes the
			// campaign popup.
			transform.parent.GetComponent<PopupCampaign>().Close( true );
		}

		/// <summary>
		/// Members are numbered 0 to 13 in declaration order. The byte read from "d" is cast to
		/// these numbers, and UNKNOWN is 0xFF.
		/// </summary>
		private enum CampaignDestination : int
		{
			STORE,
			ACHIEVEMENT,
			RANK,
			COINS,
			CREDITS,
			MYITEMS,
			HELP,
			LIKE,
			SUBSCRIBE,
			INVITE,
			SHARE,
			SHARE_CUSTOM,
			PLAY,
			URL,
			UNKNOWN = 0xFF
		}
	}
}
