/*
 * A link that has a settable Input link, so one link can take another as its input.
 */
namespace Tormeno.Net
{
    public interface iChain : iLink
    {
        iLink Input
        {
            get;set;
        }
    }
}
