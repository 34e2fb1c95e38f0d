/*
 * A named alias that points at another symbol, carries a read-only map of string constraints, and
 * can be compared with other aliases through IEquatable.
 */
using Tormeno.Net.Libs;
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    public interface iAlias : iNamed, IEquatable<iAlias>
    {
        iSymbol AliasedSymbol { get; }
        IReadOnlyDictionary<string, string> Constraints { get; }
    }
}
