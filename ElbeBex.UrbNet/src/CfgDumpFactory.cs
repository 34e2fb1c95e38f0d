/*
 * Registers CfgDumpService as the ICfgDumpService implementation. Of the factory inputs, only the
 * URB net service is passed on.
 */
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;
using ElbeBex.Core;

namespace ElbeBex.UrbNet
{
    public class CfgDumpFactory : ServiceFactoryBase<ICfgDumpService>
    {
        public override INetService Create(
            IUrbNetService urbNet,
            iVirtualNet defaultNet,
            iUser netUser,
            VirtualDevice clientDevice)
        {
            return new CfgDumpService(urbNet);
        }
    }
}
