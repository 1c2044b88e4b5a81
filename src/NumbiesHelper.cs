/*
 * Turns Sfs2X ISFSObject payloads from the server into read-only game models. UpdateData copies
 * every field of a game and runs both on construction and on later refreshes. Each run builds a
 * new PlayerData for each side and a GameConfig from the nested config object. The two Order
 * methods compare games for sorting, and GetMode maps the mode code to a world type.
 */
using Sfs2X.Entities.Data;

public class GameConfig
{
	/// <summary>
	/// Reads every rule value in one pass. The config object must not be null, because each getter
	/// is called on it directly.
	/// </summary>
	public GameConfig(ISFSObject parameters)
	{
		Width = parameters.GetInt("width");
		Height = parameters.GetInt("height");
		Deep = parameters.GetInt("deep");
		Extra = parameters.GetInt("extra");
		Players = parameters.GetInt("players");
		Range = parameters.GetInt("range");
		ExtraAmount = parameters.GetInt("extraAmount");
		SecretAmount = parameters.GetInt("secretAmount");
		MsPerTurn = parameters.GetLong("msPerTurn");
	}
	
	public int Width { get; private set; }
	public int Height { get; private set; }
	public int Deep { get; private set; }
	public int Extra { get; private set; }
	public int Players { get; private set; }
	public int Range { get; private set; }
	public int ExtraAmount { get; private set; }
	public int SecretAmount { get; private set; }
	public long MsPerTurn { get; private set; }
}

public class GameData
{
	public GameData(ISFSObject parameters)
	{
		UpdateData(parameters);
	}
	
	#region Public properties
	public string Id { get; private set; }
	public long Coins { get; private set; }
	public long Bag { get; private set; }
	public bool Started { get; private set; }
	public bool Finished { get; private set; }
	public PlayerData Player1 { get; private set; }
	public PlayerData Player2 { get; private set; }
	public long[] Winners { get; private set; }
	public long TurnTime { get; private set; }
	public long Expires { get; private set; }
	public long LastUpdate { get; private set; }
	public long PlayerTurn { get; private set; }
	public GameConfig Config { get; private set; }
	public NumbiesGameClient.WorldTypes Mode { get; private set; }
	#endregion
	
	/// <summary>
	/// A null payload returns early and keeps the current values. Called from the constructor, that
	/// leaves every property at its default: null, zero or false.
	/// </summary>
	public void UpdateData(ISFSObject parameters)
	{
		if(parameters == null)
		{
			return;
		}
		
		Id = parameters.GetUtfString("id");
		Coins = parameters.GetLong("coinsl");
		Bag = parameters.GetLong("bagl");
		Started = parameters.GetBool("started");
		Finished = parameters.GetBool("finished");
		// Each refresh assigns new Player1, Player2 and Config objects, so references kept from an
		// earlier call still point to the older objects.
		Player1 = new PlayerData(parameters.GetSFSObject("player1"));
		Player2 = new PlayerData(parameters.GetSFSObject("player2"));
		Winners = parameters.GetLongArray("winners");
		TurnTime = parameters.GetLong("turnTime");
		Expires = parameters.GetLong("expires");
		LastUpdate = parameters.GetLong("lastUpdate");
		PlayerTurn = parameters.GetLong("playerTurn");
		Config = new GameConfig(parameters.GetSFSObject("config"));
		Mode = GetMode(parameters.GetUtfString("mode"));
	}
	
	/// <summary>
	/// Compares other against this, so a list sorted with it puts later expiry first. With this at
	/// 100 and other at 200, the result is 1 and this sorts after other.
	/// </summary>
	public int OrderGameDataByExpiredDate(GameData otherObject)
	{
		return otherObject.Expires.CompareTo(this.Expires);
	}
	
	/// <summary>
	/// Uses the same reversed comparison on LastUpdate, which puts the most recently updated games
	/// first.
	/// </summary>
	public int OrderGameDataByLastUpdate(GameData otherObject)
	{
		return otherObject.LastUpdate.CompareTo(this.LastUpdate);
	}
	
	/// <summary>
	/// Any code other than M1 to M4, null included, maps to None.
	/// </summary>
	private NumbiesGameClient.WorldTypes GetMode(string mode)
	{
		if(mode == "M1") return NumbiesGameClient.WorldTypes.Water;
		if(mode == "M2") return NumbiesGameClient.WorldTypes.Wind;
		if(mode == "M3") return NumbiesGameClient.WorldTypes.Earth;
		if(mode == "M4") return NumbiesGameClient.WorldTypes.Fire;
		
		return NumbiesGameClient.WorldTypes.None;
	}
}
