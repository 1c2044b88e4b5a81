// Stand-in backend, social part: the player's platform friends (FriendListManager).
//
// Data folder (backend subfolder):
//   backend/social/friends.json      {"friends": [FriendExtract, ...]}, a FriendExtract being
//                                    {"relationship": {"friend": {"id", "nickname", "realName", "locale"}},
//                                     "server": {"id": 1} (missing when offline), "videoGame": {"id": 1}};
//                                    {"friends": []} when missing.
//   backend/social/friends/ID.json   one FriendExtract, the answer for that friend; 404 when missing.
//                                    Read at each request, so a run may change it between events.
//
// Paths answered:
//   GET  /api/social/friends          friends.json
//   GET  /api/social/friends/ID       friends/ID.json, or 404
using System.IO;

namespace Servers
{
    public static partial class Backend
    {
        static Reply SocialFriends(string[] s)
        {
            if (s.Length == 3)
                return JsonFile(Path.Combine("social", "friends.json"), "{\"friends\": []}");
            if (s.Length == 4 && long.TryParse(s[3], out long id))
                return JsonFile(Path.Combine("social", "friends", id + ".json"), null);
            return null;
        }
    }
}
