/*
 * Holds one selection entry read from a SmartFoxServer object as six integers; x and y index
 * WidgetGameBoard's tile grid.
 */
using Sfs2X.Entities.Data;

public class PlayerSelection
{
	public int m { get; private set; }
	public int x { get; private set; }
	public int y { get; private set; }
	public int ps { get; private set; }
	public int pt { get; private set; }
	public int si { get; private set; }
	public PlayerSelection(ISFSObject parameters) {
		// Null input leaves all six at 0.
		if(parameters == null) return;

		m = parameters.GetInt("m");
		x = parameters.GetInt("x");
		y = parameters.GetInt("y");
		ps = parameters.GetInt("ps");
		pt = parameters.GetInt("pt");
		si = parameters.GetInt("si");
	}
}
