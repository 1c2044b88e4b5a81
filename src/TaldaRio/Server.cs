/*
 * Wraps a server record and reads its id as a short from the parsed hash, with -1 as the default.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
    public class Server : SFSObjectWrapper<Server>
    {
        public Server(object obj)
            : base(obj)
        {
        }

        public short Id
        {
            get { return rawHash.Get("id", (short) -1); }
        }
    }
}
