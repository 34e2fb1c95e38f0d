/*
 * Async driver contract: initialize from a device path, then read or write the device's Identity.
 */
namespace ElbeBex.Infra
{
    using System.Threading.Tasks;

    using ElbeBex.UrbNet;

    public interface IInfraDriver : INetService, IAsyncDisposable
    {
        Task Init(string devicePath);

        Task<Identity> ReadIdentity();

        Task WriteIdentity(Identity value);        
    }
}
