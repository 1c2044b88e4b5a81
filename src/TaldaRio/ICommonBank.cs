namespace TaldaRio
{
	/// <summary>
	/// Marks bank flags whose resources live in the Common folder.
	/// </summary>
	public interface ICommonBank
	{
	}
}
