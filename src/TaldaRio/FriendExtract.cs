using System.Collections;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

namespace TaldaRio
{
    /// <summary>
    /// One entry of the platform friend list: the relationship ("relationship", a UserFriend whose
    /// "friend" is the other user), the game server the friend is on ("server", missing when
    /// offline) and the video game the friend plays ("videoGame").
    /// </summary>
    public class FriendExtract : SFSObjectWrapper<FriendExtract>
    {
        public FriendExtract(object obj)
            : base(obj)
        {
        }

        /// <summary>
        /// Never null: a missing key gives a relationship built from an empty hash, as UserFriend
        /// does for its user.
        /// </summary>
        public UserFriend Relationship { get; private set; }

        /// <summary>
        /// Null when the friend is on no server, which is what offline means.
        /// </summary>
        public Server Server { get; private set; }

        /// <summary>
        /// Never null: a missing key gives a video game with id -1, so comparisons with the
        /// client's game are false.
        /// </summary>
        public VideoGame VideoGame { get; private set; }

        public override void UpdateObject(ISFSObject obj)
        {
            base.UpdateObject(obj);

            Relationship = SFSObjectWrapper<UserFriend>.CreateOrNull(rawHash.GetHash("relationship", new Hashtable()));
            Server = SFSObjectWrapper<Server>.CreateOrNull(rawHash.GetHash("server", null));
            VideoGame = SFSObjectWrapper<VideoGame>.CreateOrNull(rawHash.GetHash("videoGame", new Hashtable()));
        }
    }
}
