/*
 * Reads one turn-status message from a SmartFoxServer object into properties set once in the
 * constructor: turn, player ids and points, state, the selections list, the from position, the
 * next move, timing values and nested game data.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

public class NumbiesStatus
{
	public int PlayerTurn{ get; private set; }
	public long Player1{ get; private set; }
	public long Player2{ get; private set; }
	public long Points1{ get; private set; }
	public long Points2{ get; private set; }
	public int State{ get; private set; }
	public List<PlayerSelection> Selections{ get; private set; }
	public int FromX{ get; private set; }
	public int FromY{ get; private set; }
	public int NextMove{ get; private set; }
	public long Expires{ get; private set; }
	public long LastUpdate{ get; private set; }
	public GameData GameData { get; private set; }

	public NumbiesStatus(ISFSObject parameters) {
		// With null input the numeric properties stay 0, and Selections and GameData stay null.
		if(parameters == null) return;

		PlayerTurn = parameters.GetInt("playerTurn");
		Player1 = parameters.GetLong("player1");
		Player2 = parameters.GetLong("player2");
		Points1 = parameters.GetLong("points1");
		Points2 = parameters.GetLong("points2");
		State = parameters.GetInt("state");
		// Selections keep the array's order, one PlayerSelection per element.
		Selections = GetSelectionsFromSFSArray(parameters.GetSFSArray("selections"));
		FromX = parameters.GetInt("fromX");
		FromY = parameters.GetInt("fromY");
		NextMove = parameters.GetInt("nextMove");
		Expires = parameters.GetLong("expires");
		LastUpdate = parameters.GetLong("lastUpdate");
		GameData = new GameData(parameters.GetSFSObject("gameData"));
	}

	private List<PlayerSelection> GetSelectionsFromSFSArray(ISFSArray selections) {
		// Capacity is the array size, so the list never grows while filling.
		List<PlayerSelection> playerSelections = new List<PlayerSelection>(selections.Size());
		for(var i = 0; i < selections.Size(); i++) {
			playerSelections.Add(new PlayerSelection(selections.GetSFSObject(i)));
		}
		return playerSelections;
	}
}
