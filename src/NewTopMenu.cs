/*
 * Drives a minigame top menu that places up to four player boxes and up to three versus badges on
 * layout anchors, and passes scores to a ranking child and room details to an info child. OnAwake
 * caches the children and records where box 0 starts, which becomes the parking spot for unused
 * boxes and badges. Init stores the player count and the pairs and community-board flags that
 * ShowPlayerBoxes and ShowVSBadges then read to choose a layout group. Each layout pass first
 * parks every box and badge, then moves only the active boxes onto anchors. UpdatePlayerBoxes
 * refreshes one box and then redoes the whole layout.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class NewTopMenu : Node
{
	Vector3 avatarOffScreenPosition;
	 int numPlayersGame;
	 bool roomPairs;
	 bool communityBoard;
	 MiniGameRanking ranking;
	 MiniGameInfo info;
	 readonly WidgetSmallPlayerBox[] playerBoxes = new WidgetSmallPlayerBox[4];
	 readonly tk2dSprite[] duelIcons = new tk2dSprite[3];

	protected override void OnAwake()
	{
		base.OnAwake();

		ranking = GetChildTransform("MiniGameRanking").GetComponent<MiniGameRanking>();
		info = GetChildTransform("MiniGameInfo").GetComponent<MiniGameInfo>();

		for (int i = 0; i < playerBoxes.Length; i++)
		{
			WidgetSmallPlayerBox playerBox = GetChildTransform("PlayerBox" + i).GetComponent<WidgetSmallPlayerBox>();
			playerBox.Init((GameScene)(object)GameController.Instance.CurrentScene);
			playerBox.GetChildSprite("SpriteTurnFeedback").gameObject.SetActive(false);
			playerBoxes[i] = playerBox;
		}

		// Read before any layout pass has moved box 0, so this is its position as placed in the
		// scene; ResetPositions parks every box and badge here.
		avatarOffScreenPosition = playerBoxes[0].transform.localPosition;

		// Pareja
		for (int i = 0; i < 2; i++)
			GetChildLabel("LabelNumPointsPair" + i).gameObject.SetActive(false);

		// VS Badges
		for (int i = 0; i < duelIcons.Length; i++) 
			duelIcons[i] = GetSprite ("VS" + i);
	}

	protected override void OnStart()
	{
		base.OnStart();

		// Raises the sorting order of this object and all its children by the scene's top-menu
		// base value.
		gameObject.IncSortingOrderRecursively(CurrentScene.TopMenuBaseSortingLayer);
	}

	/// <summary>
	/// The flags must be stored first, because InitInfo reads roomPairs and ShowPlayerBoxes reads
	/// all three.
	/// </summary>
	public void Init(int numPlayersGame, bool rankingDescendantOrder, bool communityBoard, bool roomFast, bool roomPairs, long roomBagCoins)
	{
		this.numPlayersGame = numPlayersGame;
		this.communityBoard = communityBoard;
		this.roomPairs = roomPairs;

		InitRanking(rankingDescendantOrder);
		InitInfo(roomFast, roomBagCoins);
		ShowPlayerBoxes();
	}

	public void InitRanking(bool descendantOrder)
	{
	}

	public void InitInfo(bool roomFast, long roomBagCoins)
	{
		info.GetComponent<MiniGameInfo>().Map(i => i.UpdateLabels(roomFast, roomPairs, roomBagCoins));
	}

	public void UpdatePoints(int[] finalPoints)
	{
		ranking.Map(r => r.UpdateData(finalPoints));

		// Without pairs, only the ranking receives the points.
		if (!roomPairs) return;

		if (!communityBoard)
		{
			// Pair 0 is players 0 and 2, and pair 1 is players 1 and 3. The ints are added before
			// string.Empty turns the sum into text: points {5,3,2,4} give "7" and "7". This needs
			// at least four entries.
			GetChildLabel("LabelNumPointsPair0").text = finalPoints[0] + finalPoints[2] + string.Empty;
			GetChildLabel("LabelNumPointsPair1").text = finalPoints[1] + finalPoints[3] + string.Empty;

		}
		else
		{
			// On a community board, each point value goes to the pair label with the same index.
			for (int i = 0; i < finalPoints.Length; i++)
			{
				GetChildLabel("LabelNumPointsPair" + i).Map(l => l.text = finalPoints[i] + string.Empty);
			}
		}
	}

	public void ShowPlayerBoxes()
	{
		ResetPositions();

		// pareja
		for(int i = 0; i < 2; i++) 
		{
			GetChildLabel ("LabelNumPointsPair" + i).gameObject.SetActive (roomPairs);
		}

		// Pairs always use "4PPair"; otherwise the name comes from the player count, so 3 players
		// gives "3P".
		Transform group = roomPairs? GetChildTransform("4PPair") : GetChildTransform(numPlayersGame + "P");

		WidgetSmallPlayerBox[] boxes = GetActiveBoxes();

		for (int i = 0; i < boxes.Length; i++)
		{
			var playerBox = boxes[i];
			// In pairs mode the anchor follows the box's table position; otherwise it follows the
			// order among active boxes, so with boxes 0 and 2 active, box 2 goes to "PositionP1".
			var pos = roomPairs ? playerBox.TablePosition : i;

			var target = group.transform.Find("PositionP" + pos);

			target.Map(vp =>
			{
				var pbv = vp.localPosition;
				playerBox.transform.localPosition = pbv;
				return pbv;
			});

			// In pairs mode the per-box point label is hidden, and the pair labels show the points
			// instead.
			playerBox.GetChildLabel("LabelNumPoints").SetActive(!roomPairs);
		}

		ShowVSBadges();
	}

	WidgetSmallPlayerBox[] GetActiveBoxes()
	{
		List<WidgetSmallPlayerBox> a = new List<WidgetSmallPlayerBox>();

		for (int i = 0; i < playerBoxes.Length; i++)
		{
			var playerBox = playerBoxes[i];

			// Inactive boxes are skipped and stay at the parking spot set by ResetPositions.
			if (!playerBox.gameObject.activeSelf) continue;

			a.Add(playerBox);
		}

		return a.ToArray();
	}

	void ShowVSBadges()
	{
		Transform group = roomPairs? GetChildTransform("4PPair") : GetChildTransform(numPlayersGame + "P");

		// numPlayersGame - 1 badges are placed: 3 players use "PositionVS0" and "PositionVS1". In
		// pairs mode the loop stops after the first one.
		for (int i = 0; i < numPlayersGame - 1; i++)
		{
			duelIcons [i].transform.localPosition = group.transform.Find ("PositionVS" + i).localPosition;

			// we only want to show 1
			if (roomPairs) break;
		}
	}

	void ResetPositions()
	{
		for (int i = 0; i < playerBoxes.Length; i++)
			playerBoxes[i].transform.localPosition = avatarOffScreenPosition;

		for (int i = 0; i < duelIcons.Length; i++) 
			duelIcons [i].transform.localPosition = avatarOffScreenPosition;
	}

	public void ShowTurnFeedback(int boxTurn)
	{
		for (int i = 0; i < playerBoxes.Length; i++)
			playerBoxes[i].GetChildSprite("SpriteTurnFeedback").gameObject.SetActive(i == boxTurn);
	}

	public void UpdatePlayerBoxes(UserVariables userVars, int pos)
	{
		// Out-of-range positions are ignored.
		if (pos < 0 || pos >= playerBoxes.Length) return;

		var playerBox = playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>();

		// Pairs mode here is read from the game client, not from the roomPairs field.
		var pairsMode = gameClient != null && gameClient.GetRoomPairs();

		// One below the top-menu base, or -1 when there is no current scene.
		var sortingIncrement = CurrentScene == null ? -1 : CurrentScene.TopMenuBaseSortingLayer-1;

		playerBox.UpdateUserVariables(userVars, pairsMode, sortingIncrement);

		OnPlayerBoxesUpdated(pos);
	}

	void OnPlayerBoxesUpdated(int pos)
	{
		ShowPlayerBoxes();

		// Update user rankings depending on their position
		ranking.Map(r => r.UpdatePlayerBoxesData(playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>(), pos));
	}

	/// <summary>
	/// Clears the ranking and every box, then parks them all; layout is not rerun until the next
	/// ShowPlayerBoxes.
	/// </summary>
	public void ClearGameState()
	{
		ranking.ClearGameState();

		for (int br = 0; br < playerBoxes.Length; br++)
			playerBoxes[br].ClearGameState();

		ResetPositions();
	}
}
