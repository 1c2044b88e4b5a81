/*
 * Wraps a server data object holding daily bonus data and its per-day entries. Scalar properties
 * read the wrapped raw object again on every access, each with its own fallback value. The day
 * list, extra item and wheel array are built only in UpdateObject, so they change only when
 * UpdateObject runs again. Each day entry builds its benefit list the same way.
 */
using System.Collections.Generic;

using Sfs2X.Entities.Data;

using TaldaRio.Extensions;


namespace TaldaRio {

    public class DailyBonus : SFSObjectWrapper<DailyBonus> {
        public DailyBonus(object obj) : base(obj) {}

        public List<DailyBonusDayInfo> DayInfo { get;  private set; }
        public long LastCollectedCoins         { get { return rawObj.GetLong("lcc", 0); } }
        public long NextCollectedCoins         { get { return rawObj.GetLong("ncc", 0); } }
        public int TimeMinutesCollectedCoin    { get { return rawObj.GetInt("tcc", 0); } }
        public bool GrantBonus                 { get { return rawObj.GetBool("grantBonus", false); } }
        public Item ExtraItem                  { get; private set; }
        public int  WheelPrize                 { get { return rawObj.GetInt("wheelPrize", 0); } }
        public int[] WheelData                 { get; private set; }

        /// <summary>
        /// The base update runs first, then the derived members are rebuilt. A missing "db" key
        /// gives an empty list and a missing "wheelData" key gives an empty array rather than null.
        /// A missing "extraItem" key passes null on to CreateOrNull.
        /// </summary>
        public override void UpdateObject(ISFSObject obj) {
            base.UpdateObject(obj);
            DayInfo = SFSObjectWrapper<DailyBonusDayInfo>.CreateFromArray(
                obj.GetArray("db", new SFSArray())
            );            
            ExtraItem = SFSObjectWrapper<Item>.CreateOrNull(obj.GetObject("extraItem", null));
            WheelData = obj.GetIntArray("wheelData", new int[0]);
        }
    }

    public class DailyBonusDayInfo : SFSObjectWrapper<DailyBonusDayInfo> {
        public DailyBonusDayInfo(object obj) : base(obj) {}

        public List<Benefit> Benefits { get; private set; }
        public int ConnectedFriends   { get { return rawObj.GetInt("f", -1); } }
        public int CoinsPerfFriend    { get { return rawObj.GetInt("cf", 0); } }

        /// <summary>
        /// Same pattern as DailyBonus: a missing "b" array yields an empty benefit list instead of
        /// null.
        /// </summary>
        public override void UpdateObject(ISFSObject obj) {
            base.UpdateObject(obj);
            Benefits = SFSObjectWrapper<Benefit>.CreateFromArray(
                obj.GetArray("b", new SFSArray())
            );
        }
    }
}
