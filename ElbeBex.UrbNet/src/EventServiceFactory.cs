/*
 * Builds the event service as an EventService over the default virtual net; the urbNet, user and
 * client device arguments go unused.
 */
using Tormeno.Net;

namespace ElbeBex.UrbNet
{
    public class EventServiceFactory: SingletonNetThreadServiceFactory<IEventService>
    {
        protected override IEventService InternalCreateServiceOnce(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
        {
            return new EventService(defaultNet);
        }
    }
}
