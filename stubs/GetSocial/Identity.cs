// Stand-in for the GetSocial SDK (GetSocialSdk.Core): IdentityInfo, UserIdentity and SourceView.
using System.Collections.Generic;

namespace GetSocialSdk.Core
{
    public enum SourceView
    {
        Unknown,
        Activities,
        Comments,
        Likes,
        Notifications
    }

    public class IdentityInfo
    {
        private IdentityInfo(string providerId, string providerUserId, string displayName, string avatarUrl)
        {
            ProviderId = providerId;
            ProviderUserId = providerUserId;
            DisplayName = displayName;
            AvatarUrl = avatarUrl;
        }

        public string ProviderId { get; private set; }

        public string ProviderUserId { get; private set; }

        public string DisplayName { get; private set; }

        public string AvatarUrl { get; private set; }

        public static IdentityInfo CreateWithGenericInfo(string providerId, string providerUserId, string displayName, string avatarUrl)
        {
            return new IdentityInfo(providerId, providerUserId, displayName, avatarUrl);
        }

        // The serialized form the IGetSocial interface passes: fields joined by '\n', in the order of CreateWithGenericInfo.
        internal static IdentityInfo Deserialize(string serialized)
        {
            if (string.IsNullOrEmpty(serialized))
            {
                return null;
            }
            string[] parts = serialized.Split('\n');
            return new IdentityInfo(parts[0], parts.Length > 1 ? parts[1] : null, parts.Length > 2 ? parts[2] : null,
                parts.Length > 3 ? parts[3] : null);
        }

        public override string ToString()
        {
            return string.Format("IdentityInfo({0}:{1}, {2}, {3})", ProviderId, ProviderUserId, DisplayName, AvatarUrl);
        }
    }

    public class UserIdentity
    {
        private readonly Dictionary<string, string> idsByProvider = new Dictionary<string, string>();

        public UserIdentity(string displayName, string avatarUrl)
        {
            DisplayName = displayName;
            AvatarUrl = avatarUrl;
        }

        public string DisplayName { get; private set; }

        public string AvatarUrl { get; private set; }

        public string GetIdForProvider(string providerId)
        {
            string id;
            return providerId != null && idsByProvider.TryGetValue(providerId, out id) ? id : null;
        }

        internal void SetIdForProvider(string providerId, string providerUserId)
        {
            idsByProvider[providerId ?? string.Empty] = providerUserId;
        }

        internal bool RemoveIdForProvider(string providerId)
        {
            return providerId != null && idsByProvider.Remove(providerId);
        }
    }
}
