/*
 * Every call to Create returns the same service instance, which the subclass builds lazily on
 * first access. Create ignores its arguments, and disposal reaches that instance only if it was
 * ever built.
 */
using System.Threading.Tasks;
using Tormeno.Net;

namespace ElbeBex.UrbNet
{
    public abstract class SingletonServiceFactory<T> : ServiceFactoryBase<T>
        where T : class, INetService
    {
        private T _service;

        protected abstract T InternalCreateServiceOnce();

        public override INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser,
            VirtualDevice clientDevice)
        {
            return Service;
        }

        protected T Service => _service ?? (_service = InternalCreateServiceOnce());
        
        public override Task DisposeAsync() => _service?.DisposeAsync() ?? Task.CompletedTask;
    }
}
