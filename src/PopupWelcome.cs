/*
 * Welcome popup: InitPopup sets the coins subtitle, fills five friend widgets and clears the new
 * player flag on the client. The widgets use the player's own friends when there are at least
 * five. Otherwise they are filled from a "lobby.listUsers" reply, and the Friends group is hidden
 * if that reply has fewer than five users. Images load in sequence: the logo download's completion
 * starts the background download, whose completion runs the scale-in animation. IntroTween keeps
 * the popup at zero scale until then.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TaldaRio;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;

public class PopupWelcome : Popup
{
	private string BackgroundFtpPath;
	private string LogoFtpPath;
	
	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		SubscribeToServerEvent( "lobby.listUsers", OnReceivedLobbyUsers );
	}
	
	protected override void OnAwake()
	{
		base.OnAwake();
		
		Closable = false;
		
		GetChildButton("ButtonPlayNow").OnTouched += ( Button ) =>
		{
			gameClient.RequestPlayNow( string.Empty );
		};
	}
	
	public void InitPopup( int initialCoins )
	{
		// Both image paths include the current game's name, so each game loads its own logo and
		// background.
		BackgroundFtpPath = "graphicsResources/popupWelcome/" + GameController.Instance.gameName + "/background";
		LogoFtpPath = "graphicsResources/popupWelcome/" + GameController.Instance.gameName + "/logo";

		GetChildLabel( "LabelCoins" ).text = Locales.GetInstance().Get( "PopupWelcome.subtitle", initialCoins );

		List<WelcomeFriendWidget> widgets = GetAllChildrenWidget<WelcomeFriendWidget>( GetChildGameObject( "Friends" ) );

		// Set amigos
		if( gameClient.Player.Friends.Count >= 5 )
		{
			int i = 0;
			
			foreach( WelcomeFriendWidget widget in widgets )
			{
				widget.Init( gameClient.Player.Friends.ElementAt( i ) );
				i++;
			}
		}
		else
		{
			// request friends
			gameClient.RequestLobbyUsers();
		}

		// Download logo
		DownloadLogo();
		
		// No es nuevo jugador
		gameClient.IsNewPlayer = false;
	}
	
	#region Events
	
	private void OnReceivedLobbyUsers( ServerCommand command )
	{
		BaseEvent evt = command.SmartFoxEvent;
		SFSObject msg = (SFSObject)evt.Params["params"];
		ISFSArray userDataArray = msg.GetSFSArray( "ud" );
		
		if( userDataArray.Count >= 5 )
		{
			List<WelcomeFriendWidget> widgets = GetAllChildrenWidget<WelcomeFriendWidget>( GetChildGameObject( "Friends" ) );
			
			// Only the first five entries are used. Each entry is an array read by position: index
			// 1 is the nick, 8 the picture and 6 the id.
			for( int i = 0; i < 5; i++ )
			{
				string nick = userDataArray.GetSFSArray(i).GetUtfString(1);
				int picture = userDataArray.GetSFSArray(i).GetInt(8);
				long id = userDataArray.GetSFSArray(i).GetLong(6);
				widgets[ i ].Init( picture, nick, id );
			}
		}
		else
		{
			GetChildGameObject( "Friends" ).SetActive( false );	
		}
	}
	
	#region Downloads
	
	private void DownloadBackground()
	{
		System.Action<bool, GameObject> onDownloadComplete = ( bool result, GameObject go ) =>
		{
			Intro();
		};
		// result is ignored, so the intro animation runs whether or not the background download
		// succeeded.
		DownloadImage( BackgroundFtpPath, GetChildGameObject( "Background" ), DownloadController.CacheType.ExpireTime, null, default(Vector2), onDownloadComplete );
	}
	
	private void DownloadLogo()
	{
		System.Action<bool, GameObject> onDownloadComplete = ( bool result, GameObject go ) =>
		{
			// The background only starts downloading after the logo's download has finished,
			// whatever its result.
			DownloadBackground();
		};
		DownloadImage( LogoFtpPath, GetChildGameObject( "Logo" ), DownloadController.CacheType.ExpireTime, null, default(Vector2), onDownloadComplete );
	}
	
	#endregion
	
	#endregion

	#region Animations

	public override void IntroTween ()
	{
		// The popup stays at zero scale until Intro runs after both downloads.
		transform.localScale = Vector3.zero;
	}
	
	private void Intro()
	{
		transform.localScale = Vector3.zero;
		NodeActionScaleTo scaleAction = new NodeActionScaleTo( 0.8f, 1f, false );
		scaleAction.Interpolator = new TaldaRio.Interpolator.ElasticOut( 0.6f );
		RunAction( scaleAction );
	}

	#endregion
}
