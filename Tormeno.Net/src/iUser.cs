/*
 * A user described only by its AccessLevel.
 */
using Tormeno.UDDB;

namespace Tormeno.Net
{
    public interface iUser
    {
        AccessLevel AccessLevel { get; }
    }
}
