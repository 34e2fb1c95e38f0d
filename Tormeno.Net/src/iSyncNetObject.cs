/*
 * Sync object that adds separate tick_rx and tick_tx calls to the plain tick.
 */
namespace Tormeno.Net
{
    public interface iSyncNetObject : iSyncObject
    {
        void tick_rx();
        void tick_tx();
    }
}
