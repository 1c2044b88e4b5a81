namespace TaldaRio
{
	/// <summary>
	/// Marks bank flags whose resources live in the current game's folder.
	/// </summary>
	public interface IGameBank
	{
	}
}
