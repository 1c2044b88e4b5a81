/*
 * Wraps a friend request between two users. Each user is built as a User from its own nested hash
 * after the base wrapper fills rawHash.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
    public class UserFriendRequest : SFSObjectWrapper<UserFriendRequest>
    {
        public UserFriendRequest(object obj)
            : base(obj)
        {
        }

        public User User { get; private set; }

        public User Friend { get; private set; }

        public long LastUpdate
        {
            get { return rawHash.Get("lastUpdate", -1L); }
        }

        public override void UpdateObject(ISFSObject obj)
        {
            base.UpdateObject(obj);

            // Unlike in UserFriend, the fallback here is null. A missing hash makes CreateOrNull
            // return null, so User or Friend can be null and callers must check.
            User = SFSObjectWrapper<User>.CreateOrNull(rawHash.GetHash("user", null));
            Friend = SFSObjectWrapper<User>.CreateOrNull(rawHash.GetHash("friend", null));
        }
    }
}
