/*
 * Holds a board square's n and t integers; null input leaves both 0.
 */
using Sfs2X;
using Sfs2X.Entities.Data;


public class Square
{
	public int n { get; private set; }
	public int t { get; private set; }

	public Square(ISFSObject parameters) {
		if(parameters == null) return;
		
		n = parameters.GetInt("n");
		t = parameters.GetInt("t");
	}
}
