/*
 * An extension method that maps each of the two known aliases to its localized resource string and
 * throws for any other alias. The symbol menu in DiagWindowViewModel uses it for its entry labels.
 */
using System;
using Tormeno.Net.Desc.DSL.Symbol;

namespace ElbeBex.Diag {
    public static class WellKnownAliasesLocalizer {
        public static string GetDisplayName(this eWellKnownAliases alias) {
            switch (alias) {
                case eWellKnownAliases.diag_func:
                    return DiagRS.WellKnownAliasesLocalizer_GetDisplayName_diag_func;
                case eWellKnownAliases.diag_design:
                    return DiagRS.WellKnownAliasesLocalizer_GetDisplayName_diag_design;
                default:
                    throw new ArgumentOutOfRangeException(nameof(alias), alias, null);
            }
        }
    }
}
