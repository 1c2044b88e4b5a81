/*
 * Exposes a title, a description, level bounds and multipliers from the wrapped SmartFox object.
 * Each property reads rawObj on every access. Missing text falls back to empty, the bounds fall
 * back to 0, and the multipliers fall back to 1, so multiplying by them leaves a value unchanged.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
    public class RangeInfo : SFSObjectWrapper<RangeInfo>
    {
        public RangeInfo(object obj)
            : base(obj)
        {
        }

        public string Title
        {
            get { return rawObj.GetString("title", string.Empty); }
        }

        public string Description
        {
            get { return rawObj.GetString("description", string.Empty); }
        }

        public double CurrencyPackMult
        {
            get { return rawObj.GetDouble("multiplier.currencyPack", 1d); }
        }

        public double DailyBonusMult
        {
            get { return rawObj.GetDouble("multiplier.dailyBonus", 1d); }
        }

        public double FastPromoMult
        {
            get { return rawObj.GetDouble("multiplier.fastPromo", 1d); }
        }

        public double FreeCoinsMult
        {
            get { return rawObj.GetDouble("multiplier.freeCoins", 1d); }
        }

        public double SpecialGameMult
        {
            // The key is built from the current video game id, which is read from GameClient on
            // each access. With id 7 the key is "7.multiplier.special".
            get { return rawObj.GetDouble(string.Format("{0}.multiplier.special", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdVideoGame), 1d); }
        }

        public int MinLvl
        {
            get { return rawObj.GetInt("min", 0); }
        }

        public int MaxLvl
        {
            get { return rawObj.GetInt("max", 0); }
        }

        public override void UpdateObject(ISFSObject obj)
        {
            // This adds nothing to the base behaviour.
            base.UpdateObject(obj);
        }
    }
}
