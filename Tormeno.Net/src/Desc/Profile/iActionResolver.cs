/*
 * Maps a service number and an action number to an iGlobalAction.
 */
namespace Tormeno.Net.Desc.Profile
{
    public interface iActionResolver
    {
        iGlobalAction resolveAction(int service_id, int action_id);
    }
}
