/*
 * Turns a SmartFoxServer object into a game snapshot: the board squares in array order, the config
 * and the mode string, all set once in the constructor.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

public class NumbiesPersistent
{
	public List<Square> board{ get; private set; }
	public GameConfig config{ get; private set; }
	public string mode{ get; private set; }

	public NumbiesPersistent(ISFSObject parameters) {
		// On null input every property stays null.
		if(parameters == null) return;

		board = GetBoardFromSFSArray(parameters.GetSFSArray("board"));
		config = new GameConfig(parameters.GetSFSObject("config"));
		mode = parameters.GetUtfString("mode");
	}

	private List<Square> GetBoardFromSFSArray(ISFSArray board) {
		List<Square> boardSquares = new List<Square>(board.Size());
		for(var i = 0; i < board.Size(); i++) {
			boardSquares.Add(new Square(board.GetSFSObject(i)));
		}
		return boardSquares;
	}

	public int GetIntMode() {
		if(mode == "M1") return 1;
		if(mode == "M2") return 2;
		if(mode == "M3") return 3;
		// Any other mode, null included, maps to 4.
		return 4;
	}
}
