/*
 * Client side of the game's server protocol: each request method packs its arguments into an
 * SFSObject and sends it as a named extension request. Most of them call smartfox.Send directly,
 * while RequestBestOpponents goes through the base helpers CreateExtensionRequest and
 * SendExtensionRequest. Two fields are shared state for later calls: step, set through UpdateStep
 * and sent with every select, and WorldType, which picks the mode for the parameterless
 * RequestRoomPlay. The shouter and the animation manager come from persistent singletons.
 */
using TaldaRio;
using Sfs2X.Requests;
using Sfs2X.Util;
using Sfs2X.Entities.Data;

public class NumbiesGameClient : GameClient
{
    public enum WorldTypes: int
    {
        None  = 0,
        Water = 1,
        Wind  = 2,
        Earth = 3,
        Fire  = 4
    }

	/// <summary>
	/// Holds the last value passed to UpdateStep, and stays 0 until that is called;
	/// SendNumbiesSelect sends it as "sp".
	/// </summary>
	private int step;
    public WorldTypes WorldType;

    public ISFSArray Modes;

    public bool PlayTutorial;

	protected override IShouter SpawnShouter()
	{
		return PersistentSingleton<NumbiesShouter, HideInHierarchy>.GetInstance();
	}

	protected override IAnimationManager SpawnAnimationManager()
	{
		return PersistentSingleton<NumbiesAnimationManager, ShowInHierarchy>.GetInstance();
	}

    public void RequestRoomList()
	{
		SFSObject data = SFSObject.NewInstance();
		smartfox.Send(new ExtensionRequest("room.list", data));
	}

	public void RequestRoomNew(long coinsl, int deep, string mode, long vs, bool fast, bool autoSelectSquaresAlone)
	{
		SFSObject data = SFSObject.NewInstance();
		data.PutLong("coinsl", coinsl);
		data.PutInt("deep", deep);
		data.PutUtfString("mode", mode);

        // The "vs" key is only sent when vs is positive, so 0 or a negative value leaves it out of
        // the request.
        if(vs > 0) {
            data.PutLong("vs", vs);
		}

		data.PutBool("fast", fast);
		data.PutBool("autoSelectSquaresAlone", autoSelectSquaresAlone);
		smartfox.Send(new ExtensionRequest("room.new", data));
	}

	public void RequestRoomJoin(string id)
	{
		SFSObject data = SFSObject.NewInstance();
		data.PutUtfString("id", id);
		smartfox.Send(new ExtensionRequest("room.join", data));
	}

    public void RequestRoomCancel(string id)
	{
		SFSObject data = SFSObject.NewInstance();
		data.PutUtfString("id", id);
		smartfox.Send(new ExtensionRequest("room.cancel", data));
	}

	public void RequestRoomLobby()
	{
		SFSObject data = SFSObject.NewInstance();
		smartfox.Send(new ExtensionRequest("room.lobby", data));
	}

    public void RequestRoomPlay()
	{
		SFSObject data = SFSObject.NewInstance();
		// With WorldType None no "mode" key is sent; otherwise Fire (4), for example, gives "M4".
		if(WorldType != WorldTypes.None) {
			data.PutUtfString("mode", "M" + (int)WorldType);
		}

        smartfox.Send(new ExtensionRequest("room.play", data));
	}

	public void RequestRoomPlay(int coins, int deep, string mode, bool fast, bool autoSelectSquaresAlone)
	{
		SFSObject data = SFSObject.NewInstance();
		data.PutInt("coins", coins);
		data.PutInt("deep", deep);
		data.PutUtfString("mode", mode);
		data.PutBool("fast", fast);
		data.PutBool("autoSelectSquaresAlone", autoSelectSquaresAlone);
		smartfox.Send(new ExtensionRequest("room.play", data));
	}

    public void RequestRoomPlayCancel(string id)
	{
		SFSObject data = SFSObject.NewInstance();
		data.PutUtfString("id", id);
		smartfox.Send(new ExtensionRequest("room.playCancel", data));
	}

	public void RequestRoomBestOpponents()
	{
		SFSObject data = SFSObject.NewInstance();
		smartfox.Send(new ExtensionRequest("room.bestOpponents", data));
	}

	public void SendNumbiesSelect(int x, int y)
	{
		SFSObject data = SFSObject.NewInstance();
		data.PutInt("x", x);
		data.PutInt("y", y);
		data.PutInt("sp", step);
		// This is the only request that names a room, smartfox.LastJoinedRoom, so the select is
		// sent to the game room the user last joined.
		smartfox.Send(new ExtensionRequest("numbies.select", data, smartfox.LastJoinedRoom));
	}

    public void RequestBestOpponents(long talsavikId, string z = null)
    {
        var data = SFSObject.NewInstance();		
        data.PutLong("id", talsavikId);

        // Only a null z leaves the key out; an empty string is still sent.
        if (z != null) {
            data.PutUtfString("z", z);
        }

        SendExtensionRequest(CreateExtensionRequest("room.bestOpponents", data));
    }

	public void UpdateStep(int step)
	{
		this.step = step;
	}

	public NumbiesStatus GetVariableNumbiesStatus()
	{
		// Builds the status from the room variable named "numbiesStatus".
		return new NumbiesStatus(GetRoomVariables("numbiesStatus"));
	}
}
