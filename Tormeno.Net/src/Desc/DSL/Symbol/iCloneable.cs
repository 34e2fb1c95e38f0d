/*
 * Contract for cloning that returns a T; T is covariant, so a clone typed as a derived type can be
 * used as its base.
 */
namespace Tormeno.Net.Desc.DSL.Symbol
{
    public interface iCloneable<out T>
    {
        T clone();
    }
}
