/*
 * Groups seven read-only int channel timeouts so that one object supplies all of a channel's
 * timing values together.
 */
namespace Tormeno.Net
{
    /// <summary>
    /// Описывает параметры протокола обмена пакетами
    /// </summary>
    public interface iProtoParam
    {
        int CHANNEL_ASYNC_WAIT_ACK_TIMEOUT { get; }
        int CHANNEL_SYNC_WAIT_ACK_TIMEOUT { get; }
        int CHANNEL_TXQUEUE_ROTTEN_TIMEOUT  { get; }
        int CHANNEL_AUTOACK_TIMEOUT  { get; }
        int CHANNEL_UNPLUGED_HEARTBEAT_TIMEOUT  { get; }
        int CHANNEL_HEARTBEAT_TIMEOUT  { get; }
        int CHANNEL_MAX_SILENT_TIME { get; }
    }
}
