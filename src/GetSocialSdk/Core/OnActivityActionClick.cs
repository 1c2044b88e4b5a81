/*
 * Callback type that takes an action id string and returns nothing.
 */
namespace GetSocialSdk.Core
{
	public delegate void OnActivityActionClick (string actionId);
}
