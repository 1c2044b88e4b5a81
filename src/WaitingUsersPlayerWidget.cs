/*
 * Fills the waiting-room seat boxes found among this widget's children. InitWidget must run first
 * to store the seat count and collect the boxes. Two-seat rooms fill boxes in order with real
 * players and blank the rest. Larger rooms send each entry to the box named by its Z value.
 * Counting players and marking the host look up boxes named WidgetPlayer0 up to maxUsers - 1.
 */
using TaldaRio;
using System;
using System.Collections.Generic;

public class WaitingUsersPlayerWidget : Node
{
	private int maxUsers;

	private List<WaitingUsersPlayerBoxWidget> playerBoxes;

	public void InitWidget(int maxUsers)
	{
		this.maxUsers = maxUsers;
		this.playerBoxes = base.GetAllChildrenWidgetRecursive<WaitingUsersPlayerBoxWidget>(base.gameObject, true);
	}

	private List<UserVariables> RealPlayers(List<UserVariables> playerList)
	{
		List<UserVariables> list = new List<UserVariables>();
		for (int i = 0; i < playerList.Count; i++)
		{
			// Entries with TalsavikId 0 are empty seats and are dropped.
			if (playerList[i].TalsavikId != 0L)
			{
				list.Add(playerList[i]);
			}
		}
		return list;
	}

	public void UpdatePlayers(List<UserVariables> playerList)
	{
		// With two seats the list is compacted, so a lone player always lands in the first box.
		// For example, entries with TalsavikId 0 and 7 put player 7 in box 0 and an empty user in
		// box 1.
		if (this.maxUsers == 2)
		{
			List<UserVariables> list = this.RealPlayers(playerList);
			for (int i = 0; i < this.playerBoxes.Count; i++)
			{
				if (i < list.Count)
				{
					this.playerBoxes[i].SetPlayerData(list[i]);
				}
				else
				{
					this.playerBoxes[i].SetPlayerData(new UserVariables(0));
				}
			}
			return;
		}
		// Boxes that no entry names keep their previous data, and entries whose Z has no matching
		// box are skipped.
		for (int j = 0; j < playerList.Count; j++)
		{
			WaitingUsersPlayerBoxWidget childWidget = this.GetChildWidget(playerList[j].Z);
			if (childWidget)
			{
				childWidget.SetPlayerData(playerList[j]);
			}
		}
	}

	private WaitingUsersPlayerBoxWidget GetChildWidget(int position)
	{
		return base.GetChildWidget<WaitingUsersPlayerBoxWidget>(string.Format("WidgetPlayer{0}", position));
	}

	public int GetNumPlayers()
	{
		int num = 0;
		for (int i = 0; i < this.maxUsers; i++)
		{
			WaitingUsersPlayerBoxWidget childWidget = this.GetChildWidget(i);
			if (childWidget && childWidget.IsUser())
			{
				num++;
			}
		}
		return num;
	}

	public void UpdateHost(int host)
	{
		for (int i = 0; i < this.maxUsers; i++)
		{
			WaitingUsersPlayerBoxWidget childWidget = this.GetChildWidget(i);
			if (childWidget)
			{
				// The host is matched by PlayerId. Each box whose player id equals host gets the
				// marker, and every other box loses it.
				childWidget.SetHost(childWidget.GetPlayerId() == host);
			}
		}
	}
}
