/*
 * Supplies the names of the CommonShouterKeys enum as this bank's list of keys.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class CommonBankDefinition : ShouterBankDefinition
    {
        public override List<string> GetKeys()
        {
            var keys = new List<string>();

            keys.AddRange(typeof(CommonShouterKeys).EnumNames());

            return keys;
        }
    }
}
