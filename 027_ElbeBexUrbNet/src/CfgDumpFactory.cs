using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.Descriptor;
using Tormeno.Net.FS;
using Tormeno.Net.Physical;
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
