namespace Tormeno.Net.Service.Publisher.Server
{
    partial class Server
    {
        /// <summary>
        /// Requests are answered as they arrive and the subscriptions are ticked by the publisher,
        /// so the server has no timed work of its own.
        /// </summary>
        public void tick(int dt)
        {
        }
    }
}
