/*
 * Gives the singleton service factory its panel service by creating a new IndicationPanelService,
 * leaving the network, user and device arguments unused.
 */
using Tormeno.Net;

namespace ElbeBex.UrbNet
{
    public class IndicationPanelFactory : SingletonNetThreadServiceFactory<IIndicationPanelService>
    {
        protected override IIndicationPanelService InternalCreateServiceOnce(IUrbNetService urbNet,
      iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
        {
            return new IndicationPanelService();
        }
    }
}
