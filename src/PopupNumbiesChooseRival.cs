/*
 * Shows a scrolling list of rival boxes in three views: friends, opponents sent by the server, or
 * both together. Init builds the friend boxes and creates allList, the shared list of every box.
 * OnStart asks the server for the best opponents, and OnReceivedOpponents adds their boxes hidden.
 * The three view methods switch which boxes are active, stack them downward from the placeholder
 * one spacing apart, and recompute the scroll limit. Scrolling moves the holder's local y to
 * follow the scroll zone.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using System;
using System.Collections.Generic;

public class PopupNumbiesChooseRival : TaldaRio.Popup
{
	/// <summary>
	/// Vertical gap in world units between stacked boxes. Box i sits spacing * i below the
	/// placeholder, so with 150 the fourth box is 450 lower.
	/// </summary>
	public float spacing = 150.0f;
	public GameObject NumbiesRivalBox;
	public int maxPlayers = 4;
	
	private NumbiesGameClient numbiesClient;
	private Transform boxPlaceHolder;
	List<NumbiesRivalBoxWidget> friendListWidget;
	List<NumbiesRivalBoxWidget> rivalListWidget;
	/// <summary>
	/// Holds every friend and opponent box. ShowAll lays this list out, and the other two views
	/// hide all of it before showing their own list.
	/// </summary>
	List<NumbiesRivalBoxWidget> allList;
	private ScrollZone scrollZone;
	private GameObject scrollHolder;
	private tk2dSprite avatar;
	
	/// <summary>
	/// Puts online boxes first: the arguments are swapped, so true sorts before false. List.Sort is
	/// unstable, so boxes with the same status may not keep their order.
	/// </summary>
	static Comparison<NumbiesRivalBoxWidget> CompareOnline = (NumbiesRivalBoxWidget x, NumbiesRivalBoxWidget y) =>
	{
		return y.IsOnline.CompareTo(x.IsOnline);
	};
	
	protected override void OnAwake()
	{
		base.OnAwake();
		
		numbiesClient = gameClient as NumbiesGameClient;
			
		TaldaRio.Button closeButton = GetChildButton("ButtonClose");
		closeButton.OnTouched +=  (Button) =>
		{
			Close();
		};
		
		boxPlaceHolder = GetChildTransform("RivalBoxPlaceHolder");
		
		// Both scroll limits start at zero, so nothing scrolls until CalculateMaxScroll sets the
		// upper y limit.
		scrollZone = GetChildWidget<ScrollZone>("ScrollZone");
		scrollZone.OnScrolled += OnScrollFriendList;
		scrollZone.ScrollMovementMinimum = 1;
		scrollZone.ShouldLimitScroll = true;
		scrollZone.ScrollLimitsX = Vector2.zero;
		scrollZone.ScrollLimitsY = Vector2.zero;
		
		scrollHolder = GetChildWidget<Node>("ScrollHolder").gameObject;
	}
	
	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		
		SubscribeToServerEvent("room.bestOpponents", new Action<ServerCommand>(OnReceivedOpponents));
	}
	
	protected override void OnStart ()
	{
		base.OnStart();
		
		// The reply is handled by OnReceivedOpponents through the room.bestOpponents subscription.
		numbiesClient.RequestBestOpponents(gameClient.Player.UserVariables.TalsavikId, null);
	}
	
	/// <summary>
	/// Must run before the opponents reply arrives, because OnReceivedOpponents adds to allList,
	/// which is created here. Friend boxes are only built for a Facebook player with at least one
	/// friend.
	/// </summary>
	public void Init(List<Friend> listPlayers)
	{
		friendListWidget = new List<NumbiesRivalBoxWidget>();
		rivalListWidget = new List<NumbiesRivalBoxWidget>();
		allList = new List<NumbiesRivalBoxWidget>();
		if(TaldaRio.PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook && listPlayers.Count > 0)
		{
			InitPlayersList(listPlayers);
		}
		
		// Sets the scroll range for the boxes that exist now. Opponent boxes added later are
		// hidden, and each view switch recomputes the range.
		CalculateMaxScroll();
	}
	
	private void InitPlayersList(List<Friend> listPlayers)
	{
		for(int i = 0; i < listPlayers.Count; ++i)
		{
			 
			GameObject obj = InstantiateObject(NumbiesRivalBox, boxPlaceHolder);
			// Boxes are placed in the order of the incoming list. The sort below reorders the
			// lists but not these positions, which are only redone when a view method lays the
			// boxes out.
			obj.transform.position = new Vector3(boxPlaceHolder.transform.position.x, boxPlaceHolder.transform.position.y - spacing * i, boxPlaceHolder.transform.position.z);
			
			NumbiesRivalBoxWidget playerInfoBox = obj.GetComponent<NumbiesRivalBoxWidget>();
			
			playerInfoBox.Init(listPlayers[i].TalsavikId,
				listPlayers[i].Nickname,
				listPlayers[i].Level,
				listPlayers[i].Online);
			
			
			friendListWidget.Add(playerInfoBox);
			allList.Add(playerInfoBox);
		}
		
		friendListWidget.Sort(CompareOnline);
		allList.Sort(CompareOnline);
	}
	
	private void OnScrollFriendList(ScrollZone scroll)
	{
		// Unity's implicit bool is false once the holder's GameObject is destroyed, so a late
		// scroll event does nothing.
		if (scrollHolder)
		{
			Vector3 holderPos = scrollHolder.transform.localPosition;
			
			// Only y follows the scroll; x and z keep the holder's own values.
			holderPos.y = scroll.ScrollPosition.y;
			
			scrollHolder.transform.localPosition = holderPos;
		}
	}
	
	public override void IntroTween ()
	{
		NodeActionMoveTo tween = new NodeActionMoveTo(0.8f, Vector2.zero, false);
		tween.Interpolator = new Interpolator.ElasticOut(0.6f);
		
		RunAction(tween);
		// Once the slide-in ends, the scroll zone is pushed 40 units along z.
		tween.OnFinish((NodeAction a) => 
		{
			scrollZone.gameObject.transform.position = new Vector3(scrollZone.gameObject.transform.position.x, scrollZone.gameObject.transform.position.y, scrollZone.gameObject.transform.position.z+40);
		});
	}
	
	public override void OutroTween ()
	{
		NodeActionMoveTo moveTween = new NodeActionMoveTo(0.8f, new Vector2(0, -1500f), false);
		moveTween.Interpolator = new Interpolator.ElasticOut(0.6f);
		
		
		NodeActionInvoke onPreDestroy = new NodeActionInvoke(() => 
		{
			if (OnPreDestroy != null)
				OnPreDestroy(this);
		});
		
		NodeActionInvoke destroyPopup = new NodeActionInvoke(() => UnityEngine.GameObject.Destroy(gameObject));
		
		NodeActionSequence sequence = new NodeActionSequence(moveTween, onPreDestroy, destroyPopup);
		// A false result means the sequence did not start. The same pre-destroy callback and
		// destroy then run at once, so the popup still closes.
		if (!RunAction(sequence))
		{
			Debug.LogWarning(string.Format("Popup {0} failed to play outro so we will just destroy it.", name));
			if (OnPreDestroy != null)
				OnPreDestroy(this);
			
			GameObject.Destroy(gameObject);
		}
	}
	
	private void OnReceivedOpponents(TaldaRio.ServerCommand command)
	{
		BaseEvent e = command.SmartFoxEvent;
		// The reply must carry an SFSObject under params with an opponents array; any other type
		// makes this cast throw.
		SFSObject o = (SFSObject)e.Params["params"];
		ISFSArray leaderboard = o.GetSFSArray("opponents");
		
		// A new list replaces the old one, but boxes from any earlier reply stay in allList.
		rivalListWidget = new List<NumbiesRivalBoxWidget>();
		
		for(int i = 0; i< leaderboard.Size(); ++i)
		{
			ISFSObject leaderStats = leaderboard.GetSFSObject(i);
			
			long talsavikId;            
            // Missing fields fall back to -1 for id and level, a placeholder nickname, and
            // offline, so a partial entry still gets a box.
            talsavikId = TaldaRio.Extensions.SmartFoxExt.GetLong(leaderStats, "id", (long) - 1);
			
			string nickname = TaldaRio.Extensions.SmartFoxExt.GetString(leaderStats, "nickname", "NAME_NOT_FOUND");
			
			int level = TaldaRio.Extensions.SmartFoxExt.GetInt(leaderStats, "level", (int) - 1);
			
			bool online = TaldaRio.Extensions.SmartFoxExt.GetBool(leaderStats, "online", false);

			GameObject obj = InstantiateObject(NumbiesRivalBox, boxPlaceHolder);
			
			NumbiesRivalBoxWidget playerInfoBox = obj.GetComponent<NumbiesRivalBoxWidget>();
			
			playerInfoBox.Init(talsavikId, nickname, level, online);
			
			rivalListWidget.Add(playerInfoBox);
			allList.Add(playerInfoBox);
			// Opponent boxes start hidden and appear only when HideFriendsAndShowRivals or ShowAll
			// runs.
			playerInfoBox.SetActive(false);
		}
		
		
		
		rivalListWidget.Sort(CompareOnline);
		allList.Sort(CompareOnline);
	}
	
	public void HideRivalsAndShowFriends()
	{
		// The limit and holder are reset before relayout so the new list starts at the top;
		// CalculateMaxScroll sets the limit again at the end.
		scrollZone.ScrollLimitsY.y = 0;
		scrollHolder.transform.localPosition = Vector3.zero;
		for(int i = 0; i < rivalListWidget.Count; ++i)
		{
			rivalListWidget[i].SetActive(false);
		}
		
		// allList also holds the rival boxes, so this pass covers them too.
		for(int i = 0; i < allList.Count; ++i)
		{
			allList[i].SetActive(false);
		}
		
		for(int i = 0; i < friendListWidget.Count; ++i)
		{
			friendListWidget[i].SetActive(true);
			// Friends stack down from the placeholder in their sorted order, one spacing per box.
			friendListWidget[i].transform.position = new Vector3(boxPlaceHolder.transform.position.x, boxPlaceHolder.transform.position.y - spacing * i, boxPlaceHolder.transform.position.z);
		}
		
		CalculateMaxScroll();
	}
	
	public void HideFriendsAndShowRivals()
	{
		scrollZone.ScrollLimitsY.y = 0;
		scrollHolder.transform.localPosition = Vector3.zero;
		for(int i = 0; i < friendListWidget.Count; ++i)
		{
			friendListWidget[i].SetActive(false);
		}
		
		for(int i = 0; i < allList.Count; ++i)
		{
			allList[i].SetActive(false);
		}
		
		for(int i = 0; i < rivalListWidget.Count; ++i)
		{
			rivalListWidget[i].SetActive(true);
			rivalListWidget[i].transform.position = new Vector3(boxPlaceHolder.transform.position.x, boxPlaceHolder.transform.position.y - spacing * i, boxPlaceHolder.transform.position.z);
		}
		
		CalculateMaxScroll();
	}
	
	public void ShowAll()
	{
		scrollZone.ScrollLimitsY.y = 0;
		scrollHolder.transform.localPosition = Vector3.zero;
		// pos steps down by spacing per box, which gives the same layout as spacing * i.
		Vector3 pos = boxPlaceHolder.transform.position;
		for(int i = 0; i < friendListWidget.Count; ++i)
		{
			friendListWidget[i].SetActive(false);
		}
		
		for(int i = 0; i < rivalListWidget.Count; ++i)
		{
			rivalListWidget[i].SetActive(false);
		}
		
		for(int i = 0; i < allList.Count; ++i)
		{
			allList[i].SetActive(true);
			allList[i].transform.position = new Vector3(pos.x, pos.y, pos.z);
			pos.y -= spacing;
		}
		
		CalculateMaxScroll();
	}
	
	private void CalculateMaxScroll()
	{
		Bounds bounds = scrollZone.GetMaxBounds();
		// The limit is the height of the scroll zone's max bounds minus half the screen height.
		// For example, bounds 1200 high on an 800-unit screen allow 800. When the bounds are
		// shorter than half the screen, the result is negative and is left as is.
		scrollZone.ScrollLimitsY.y = bounds.size.y - CurrentScene.MainCamera.ScreenExtents.height * 0.5f;
	}
}
