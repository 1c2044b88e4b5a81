/*
 * Parameterless callback type whose bool result goes back to the invoker.
 */
namespace GetSocialSdk.Core
{
	public delegate bool OnInviteButtonClick();
}
