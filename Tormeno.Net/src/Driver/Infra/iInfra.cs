/*
 * Describes an infrastructure by InfraName, with an APath point and an isStaticAPath flag.
 */
using Tormeno.Net.Driver.URB;

namespace Tormeno.Net.Driver.Infra
{
    public interface iInfra
    {
        string InfraName { get; }
        bool isStaticAPath { get;  }
        Point APath { get; }
    }

}
