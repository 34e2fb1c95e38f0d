/*
 * Declares the kinds of scheme item and the scheme roles, where None is the default role because
 * it equals 0.
 */
namespace Tormeno.Net.Desc.DSL.Scheme
{
    public enum eSchemeItemType
    {
        Static, Branch, Scheme, Optional
    }

    public enum eWellknownSchemeRole
    {
        None, VID, SN, Time, ProbeTime
    }
}
