/*
 * Extension that creates an IInfraDriver from the service and awaits its Init, so the returned
 * driver is ready to use.
 */
namespace ElbeBex.Infra
{
    using System.Threading.Tasks;

    using ElbeBex.UrbNet;

    public static class InfraDriverHelper
    {
        public static async Task<IInfraDriver> CreateAndInitInfra(this IUrbNetService src, string devicePath)
        {
            var service = src.CreateService<IInfraDriver>();
            await service.Init(devicePath);
            return service;
        }
    }
}
