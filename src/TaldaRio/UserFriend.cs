/*
 * Wraps a friendship entry. Its flags and last update time come from the parsed hash, and the
 * nested "friend" hash becomes a User.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using System.Collections;
using UnityEngine;

namespace TaldaRio
{
    public class UserFriend : SFSObjectWrapper<UserFriend>
    {
        public UserFriend(object obj)
            : base(obj)
        {
        }

        public User User { get; private set; }

        public bool Favourite
        {
            get { return rawHash.Get("favourite", false); }
        }

        public bool Banned
        {
            get { return rawHash.Get("banned", false); }
        }

        public long LastUpdate
        {
            get { return rawHash.Get("lastUpdate", -1L); }
        }

        public override void UpdateObject(ISFSObject obj)
        {
            base.UpdateObject(obj);

            // This runs after base.UpdateObject has filled rawHash. The fallback is an empty
            // Hashtable rather than null, so when it is used, User is a User with default values
            // instead of null.
            User = SFSObjectWrapper<User>.CreateOrNull(rawHash.GetHash("friend", new Hashtable()));
        }
    }
}
