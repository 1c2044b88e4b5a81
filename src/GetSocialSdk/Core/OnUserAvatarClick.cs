/*
 * Callback type that takes a user identity and a source view and returns a bool.
 */
namespace GetSocialSdk.Core
{

	public delegate bool OnUserAvatarClick (UserIdentity userIdentity, SourceView source);
}
