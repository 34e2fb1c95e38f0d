/*
 * Contract that turns an operand string into an Instance.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Scheme
{
    public interface iOperandResolver
    {
        Instance resolve(string operand);
    }
}
