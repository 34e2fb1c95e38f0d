/*
 * Builds the infrastructure device map service as an InfraDeviceMapService over the default
 * virtual net and ignores the other arguments. That constructor subscribes to the infrastructure's
 * update event, so creating the service starts the node tracking.
 */
using Tormeno.Net;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Service.Infra;
using Tormeno.UDDB;
using System.Reactive.Subjects;
using System.Windows.Threading;
using Tormeno.UDDB.Imp;
using NLog;
using ElbeBex.Core.Common;

namespace ElbeBex.UrbNet
{
    public class InfraDeviceMapFactory:SingletonNetThreadServiceFactory<IInfraDeviceMapService>
    {
        protected override IInfraDeviceMapService InternalCreateServiceOnce(IUrbNetService urbNet, iVirtualNet defaultNet,
            iUser netUser, VirtualDevice clientDevice)
        {
            return new InfraDeviceMapService(defaultNet);
        }
    }
}
