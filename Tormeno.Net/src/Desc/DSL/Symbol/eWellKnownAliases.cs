/*
 * Lists the alias names diag_func and diag_design, which are numbered 0 and 1 in that order.
 */
namespace Tormeno.Net.Desc.DSL.Symbol
{
    public enum eWellKnownAliases
    {
        diag_func, diag_design
    }
}
