/*
 * Callback type given a content type and a content string, returning a string.
 */
namespace GetSocialSdk.Core
{
	public delegate string OnUserGeneratedContent (GetSocial.ContentType contentType, string content);
}
