/*
 * Reads a user's id, names and locale from the parsed hash, with -1, empty strings and "en" as
 * defaults. Both names go through UnicodeUtils.FromHtmlEncodeToString on every read, so the hash
 * itself keeps the stored form.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
    public class User : SFSObjectWrapper<User>
    {
        public User(object obj)
            : base(obj)
        {
        }

        public long Id
        {
            get { return rawHash.Get("id", -1L); }
        }

        public string Nickname
        {
            get { 
                string nick = rawHash.Get<string>("nickname", string.Empty);
                return UnicodeUtils.FromHtmlEncodeToString(nick);
            }
        }

        public string RealName
        {
            get {
                string real = rawHash.Get<string>("realName", string.Empty);
                return UnicodeUtils.FromHtmlEncodeToString(real);
            }
        }

        public string Locale
        {
            get { return rawHash.Get("locale", "en"); }
        }
    }
}
