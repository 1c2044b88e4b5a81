/*
 * Abstract base whose subclasses return the list of shout keys a bank defines.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public abstract class ShouterBankDefinition : IShouterBankDefinition
    {
        public abstract List<string> GetKeys();
    }
}
