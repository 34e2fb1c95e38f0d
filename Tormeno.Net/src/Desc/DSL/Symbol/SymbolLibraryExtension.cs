/*
 * Looks up a symbol by alias in the library's alias collection, matching against a context of
 * string values. Every overload ends in the first one. A well-known alias is passed by its enum
 * name. A device card becomes a context holding cid, vid, sw_version and hw_version, with any
 * outer context set as its parent.
 */
using System;
using System.Collections.Generic;

using Tormeno.Net.Desc.DSL.Symbol;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    public static class SymbolLibraryExtension
    {
        static public iSymbol find(this SymbolLibrary lib, String alias_name, 
            iContext<String> context, MatchOption op = null, List<MatchingResult<iAlias>> matching_result_list = null)
        {
            var all = lib.Aliases.find(alias_name, context, op);

            // The caller's list is cleared and receives every match, even when the method then
            // returns null.
            if (matching_result_list != null)
            {
                matching_result_list.Clear();
                matching_result_list.AddRange(all);
            }

            if (all.Count == 0) return null;

            // The first result is taken as the answer, but a first result weighing below 0.001
            // counts as no match.
            if (all[0].Weight < 0.001)
            {  
               return null;

            }

            return all[0].Value.AliasedSymbol;
        }

        static public iSymbol find(this SymbolLibrary lib, eWellKnownAliases alias, iContext<String> context, 
            MatchOption op = null, List<MatchingResult<iAlias>> matching_result_list = null)
        {
            return find(lib, alias.ToString(), context, op, matching_result_list);
        }

        static public iSymbol find(this SymbolLibrary lib, eWellKnownAliases alias, DeviceCard card, 
            iContext<String> ext_context = null, MatchOption op = null, List<MatchingResult<iAlias>> opt_matching_result_list = null)
        {
            // A fresh context is made on each call, so the card's values are never written into
            // ext_context.
            Context<String> internal_context = new Context<String>() { Parent = ext_context };
            push2Context(internal_context, card);
            return find(lib, alias, internal_context, op, opt_matching_result_list);
        }


        static public List<KeyValuePair<eWellKnownAliases, iSymbol>> findAllDiagnosticsSymbol(this SymbolLibrary lib, DeviceCard card, 
            iContext<String> ext_context = null, MatchOption op = null)
        {
            List<KeyValuePair<eWellKnownAliases, iSymbol>> diags = new List<KeyValuePair<eWellKnownAliases, iSymbol>>();
            foreach (var alias in WellKnownAliasRegistry.getAllDiagnosticsAliaseses())
            {
                // Aliases with no matching symbol are left out, so the result can be shorter than
                // the registry.
                var diag_symbol = lib.find(alias, card, ext_context, op, null);
                if (diag_symbol != null) diags.Add(new KeyValuePair<eWellKnownAliases, iSymbol>(alias, diag_symbol));
            }
            return diags;
        }


        static private void push2Context(Context<String> ctx, DeviceCard card)
        {
            ctx.addSetAction("cid", card.CID.ToString());
            ctx.addSetAction("vid", card.VID.ToString());
            ctx.addSetAction("sw_version", card.SV.ToString());
            ctx.addSetAction("hw_version", card.HV.ToString());
        }
    }
}
