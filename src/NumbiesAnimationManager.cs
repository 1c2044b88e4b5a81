using TaldaRio;

/// <summary>
/// The game's animation manager (NumbiesGameClient spawns it); it starts with no banks.
/// </summary>
public class NumbiesAnimationManager : AnimationManager<NumbiesAnimationManager>
{
}
