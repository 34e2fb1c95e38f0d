/*
 * Adds pre_tick and post_tick to the tick_rx and tick_tx of iSyncNetObject.
 */
namespace Tormeno.Net
{
    public interface iVerySyncNetObject : iSyncNetObject
    {
        void pre_tick();
        void post_tick();
    }

}
