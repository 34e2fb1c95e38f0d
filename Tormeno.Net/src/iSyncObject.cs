/*
 * Object advanced by tick, which is given an int dt.
 */
namespace Tormeno.Net
{
    public interface iSyncObject
    {
        void tick(int dt);
    }
}
