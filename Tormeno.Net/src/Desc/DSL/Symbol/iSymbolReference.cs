/*
 * Reference from a symbol node to a parameter or a symbol, with an Inline flag and ordered
 * name-value arguments. resolve produces a string and takes an iParamResolver as its helper.
 */
using Tormeno.Net.Libs;
using System.Collections.Generic;

namespace Tormeno.Net.Desc.DSL.Symbol
{    
    public interface iSymbolReference 
    {
        string Link { get; }
        eSymbolReferenceType Type { get; }

        bool Inline { get; }
        string resolve(iParamResolver param_resolver);
        IReadOnlyList<KeyValuePair<string, string>> Args { get; }
    }
}
