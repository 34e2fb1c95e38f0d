/*
 * Wraps an IUrbDriver opened for the "INFRA" interface and reads or writes its "identity" property
 * as an Identity.
 */
namespace ElbeBex.Infra
{
    using System.Threading.Tasks;

    using ElbeBex.UrbNet;

    /// <summary>
    /// Класс InfraDriver предоставляет свойства.
    /// </summary>
    public class InfraDriver : IInfraDriver
    {
        private IUrbDriver _urb;

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Only sets IsDisposed, on a background task.
        /// </summary>
        public Task DisposeAsync()
        {
            return Task.Factory.StartNew(() => this.IsDisposed = true);
        }

        public async Task Init(string devicePath)
        {
            // Must finish before ReadIdentity or WriteIdentity, because both use _urb without
            // checking it.
            this._urb = await UrbNetService.Instance.CreateAndInitUrb(devicePath, "INFRA");
        }

        public Task<Identity> ReadIdentity()
        {
            return this._urb.Property("identity").Read<Identity>();
        }

        public Task WriteIdentity(Identity value)
        {
            return this._urb.Property("identity").Write(value);
        }
    }
}
