/*
 * Callback type receiving referral data as a list of string-to-string dictionaries.
 */
namespace GetSocialSdk.Core
{
	using System.Collections.Generic;

	public delegate void OnReferralDataReceived(List<Dictionary<string, string>> referralData);
}
