using TaldaRio;

/// <summary>
/// The game's sound player: the common and game sound banks (NumbiesGameClient spawns it).
/// </summary>
public class NumbiesShouter : CommonShouter<NumbiesShouter>
{
}
