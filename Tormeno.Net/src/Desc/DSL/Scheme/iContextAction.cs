/*
 * Contract for an action applied to a scheme iContext, which also gets an Instance named
 * site_value.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Scheme
{
    public interface iContextAction
    {
        void apply(iContext ctx, Instance site_value);
    }

}
