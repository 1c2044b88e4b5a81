/*
 * Lays out and feeds the four small player boxes, the duel icons and the pair score labels across
 * the top of a game table, and forwards scores and player data to MiniGameRanking. OnStart
 * collects the boxes and icons by child name and records the starting spot of box 0 as the
 * off-screen park position. Init then stores the room mode flags and places everything from the
 * matching template under Settings. Later calls push points, turn, pot and user data into the
 * boxes, and ClearGameState parks them again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio;

public class TopMenu: Node
{
	public MiniGameInfo MiniGameInfo;
	public MiniGameRanking MiniGameRanking;

	/// <summary>
	/// Room mode flags set by Init; pairs and communityBoard decide how scores are shown and which
	/// layout template is used.
	/// </summary>
	private bool pairs;
	private bool desdentOrder;
	private bool communityBoard;

	public bool PlayerBoxesInited;

	private List<GameObject> playerBoxes;
	private List<tk2dSprite> duelIcons;
	/// <summary>
	/// Where box 0 sits before any layout; ResetPositions parks every box and duel icon here, which
	/// keeps unused ones hidden.
	/// </summary>
	private Vector3 originalOffScreenPosition;

	public TopMenu() { }

	protected override void OnAwake()
	{
		playerBoxes = new List<GameObject>();
		duelIcons = new List<tk2dSprite>();
	}
	protected override void OnStart()
	{
		base.OnStart();

		// Four boxes named PlayerBox0 to PlayerBox3 are collected; the list index matches the name
		// suffix, and other methods use it as the seat index.
		for (int i = 0; i<4; i++)
		{
			playerBoxes.Add(GetChildGameObject("PlayerBox"+i));
			playerBoxes[i].GetComponent<WidgetSmallPlayerBox>().Init(GameController.Instance.CurrentScene as GameScene);
		}

		this.originalOffScreenPosition = this.playerBoxes[0].transform.localPosition;

		foreach (var box in playerBoxes)
		{
			var wsbp = box.GetComponent<WidgetSmallPlayerBox>();
			wsbp.GetChildSprite("SpriteTurnFeedback").gameObject.SetActive(false);

		}
		for(int i = 0 ; i < 2 ; i ++)
		{
			GetChildLabel("LabelNumPointsPair"+i).gameObject.SetActive(false);
		}

		// Icons VS0 to VS2 give one duel icon between each pair of neighbouring players, for up to
		// four players.
		for(int i = 0 ; i < 3 ; i++)
		{
			duelIcons.Add(GetSprite("VS"+i));
		}

		// Shifts the sorting order of the whole hierarchy by the scene's base so the menu draws at
		// the scene's top menu layer.
		this.gameObject.IncSortingOrderRecursively(this.CurrentScene.TopMenuBaseSortingLayer);
	}

	/// <summary>
	/// Needs OnStart to have run, since the ranking and the layout both use the collected boxes;
	/// pairs is set before the layout call, which reads it.
	/// </summary>
	public void Init(int numPlayersGame, bool rankingDesdendentOrder, bool isCommunityBoard, bool roomFast, bool roomPairs, long roomBagCoins)
	{
		communityBoard = isCommunityBoard;
		desdentOrder = rankingDesdendentOrder;
		pairs = roomPairs;
		InitMiniGameRanking();
		InitMiniGameInfo(roomFast, pairs, roomBagCoins);
		InitTopMenuPlayerBoxesPositions(numPlayersGame, roomPairs);
	}

	public void InitMiniGameRanking()
	{
		if(this.MiniGameRanking == null)
		{
			Debug.Log("No MiniGameRanking");
			return;
		}
		MiniGameRanking.Init(playerBoxes, desdentOrder, communityBoard, pairs);
	}
    private void InitMiniGameInfo(bool roomFast, bool roomPairs, long roomBagCoins)
    {
		if (this.MiniGameInfo == null)
		{
			Debug.Log("No MiniGameInfo");
			return;
		}

		this.MiniGameInfo.UpdateLabels(roomFast, roomPairs, roomBagCoins);
    }

	/// <summary>
	/// In pairs mode without a community board, seats 0 and 2 form one team and seats 1 and 3 the
	/// other: points {10,5,7,3} show 17 and 8. With a community board, index i writes
	/// LabelNumPointsPair plus i and skips indices that have no such label.
	/// </summary>
	public void UpdatePoints(int[] finalPoints)
	{
		if(pairs)
		{
			if(!communityBoard)
			{
				GetChildLabel("LabelNumPointsPair0").text = (finalPoints[0] + finalPoints[2])+"";
				GetChildLabel("LabelNumPointsPair1").text = (finalPoints[1] + finalPoints[3])+"";
			}
			else
			{
				for(int i = 0; i < finalPoints.Length; i++)
				{
					if(GetChildLabel("LabelNumPointsPair"+i) != null)
					{
						GetChildLabel("LabelNumPointsPair"+i).text = (finalPoints[i])+"";        
        			}
				}
			}
		}

		MiniGameRanking.UpdateData(finalPoints);
	}

	/// <summary>
	/// Only the box at index boxTurn shows its turn marker; a value outside the box indices hides
	/// every marker.
	/// </summary>
	public void ShowTurnFeedback(int boxTurn)
	{
		for(int i = 0 ; i < playerBoxes.Count; i++)
		{
			WidgetSmallPlayerBox wsbp = playerBoxes[i].GetComponent<WidgetSmallPlayerBox>();
			wsbp.GetChildSprite("SpriteTurnFeedback").gameObject.SetActive(i == boxTurn);

		}
	}

	private void ResetPositions()
	{
		foreach(var playerBox in playerBoxes)
			playerBox.transform.localPosition = this.originalOffScreenPosition;
		
		for(int i = 0 ; i < duelIcons.Count() ; i++)
		{
			this.duelIcons[i].transform.localPosition = this.originalOffScreenPosition;
		}
	}

	/// <summary>
	/// Parks everything first, so boxes and icons the chosen template does not place stay off
	/// screen.
	/// </summary>
	public void InitTopMenuPlayerBoxesPositions(int numPlayersGame, bool roomPairs)
	{
		ResetPositions();

		for(int i = 0 ; i < 2 ; i ++)
		{
			GetChildLabel("LabelNumPointsPair"+i).gameObject.SetActive(pairs);
		}
		// For example, 3 players without pairs use the Settings child "3P", while any pairs room
		// uses "4PPair".
		Transform t = !pairs ? GetTransform("Settings").transform.Find(numPlayersGame+"P"): GetTransform("Settings").transform.Find("4PPair");

		int j = 0;
		foreach(var playerBox in playerBoxes.Where(box => box.gameObject.activeSelf))
		{
			// Set only when at least one active box gets positioned.
			PlayerBoxesInited = true;

			WidgetSmallPlayerBox wsbp = playerBox.GetComponent<WidgetSmallPlayerBox>();
			// Without pairs, active boxes fill consecutive slots, so active boxes 0 and 2 land on
			// PositionP0 and PositionP1; with pairs, each box goes to the slot of its own
			// TablePosition.
			var boxIndex = !pairs ? j : wsbp.TablePosition;
			var playerTransform = t.transform.Find("PositionP" + boxIndex);

			playerBox.transform.localPosition = playerTransform.transform.localPosition;
			// Per-box points are hidden in pairs mode, where the team totals are shown instead.
			wsbp.GetChildLabel("LabelNumPoints").gameObject.SetActive(!pairs);
			j++;
		}

		// With 4 players and no pairs, icons go to PositionVS0, PositionVS1 and PositionVS2; a
		// pairs room stops after PositionVS0.
		for(int i = 0 ; i < numPlayersGame-1 ; i ++)
		{
			duelIcons[i].transform.localPosition = t.transform.Find("PositionVS"+i).transform.localPosition;
			if(roomPairs)
				break;
		}
	}

	/// <summary>
	/// Indices outside the box list are ignored. Pairs mode here comes from the game client rather
	/// than the pairs field, and the box draws one step below the menu's base sorting order, or at
	/// -1 when there is no scene.
	/// </summary>
	public void UpdatePlayerBoxes(UserVariables userVars, int pos)
	{
		if (pos >= 0 && pos < playerBoxes.Count)
		{
			WidgetSmallPlayerBox wsbp = playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>();
			var isPairs = gameClient != null ? gameClient.GetRoomPairs() : false;
			var baseSortingLayer = CurrentScene != null ? CurrentScene.TopMenuBaseSortingLayer - 1 : -1;
			wsbp.UpdateUserVariables(userVars, isPairs, baseSortingLayer);
			OnPlayerBoxesUpdated(pos);
        }
    }

    public void ChangeMiniGameInfoGameType(string type)
    {
        MiniGameInfo.ChangeTypeLabel(type);
    }

	private void OnPlayerBoxesUpdated(int pos)
	{
		MiniGameRanking.UpdatePlayerBoxesData(playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>(), pos);
	}

	public void UpdatePotPlayer(int pos, bool hasPot)
	{
		playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>().UpdatePot(hasPot);
	}

	/// <summary>
	/// After this, InitTopMenuPlayerBoxesPositions must run again before the boxes show on screen.
	/// </summary>
	public void ClearGameState()
	{
		MiniGameRanking.ClearGameState();

		foreach(var box in playerBoxes)
			box.GetComponent<WidgetSmallPlayerBox>().ClearGameState();

		this.ResetPositions();
	}
}
