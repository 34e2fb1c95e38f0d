/*
 * Implements IUrbDriver directly on a test net. Init or InitNotExist opens a remote client
 * interface on the factory's thread and keeps it in ifc. Property and Method hand out small
 * wrappers that turn each read, write or call into one request through Send. Send builds and sends
 * the request on that thread and completes its task from the reply or fail callback, or from an
 * exception thrown while building. Init or InitNotExist must have finished before Title,
 * Description, Property or Method are used, since they all read ifc.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElbeBex.UrbNet;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;
using Instance = Tormeno.Net.Desc.Instance;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Tests.Shared
{
    /// <summary>
    /// The URB connection 027's drivers take from UrbNetService: UrbDriver, UrbProperty and
    /// UrbMethod are WPF DispatcherObjects and do not load here, so this opens the device's
    /// interface on the test net as UrbDriver does (Init by the map, InitNotExist by the VID) and
    /// sends each read, write and call on the net's thread, completing with the device's reply.
    /// </summary>
    class NetUrb : IUrbDriver
    {
        const int Timeout = 5000;
        readonly iVirtualNet net;
        readonly iVirtualDevice client;
        readonly TaskFactory factory;
        /// <summary>
        /// Set by Open on the factory thread; null until Init or InitNotExist has finished.
        /// </summary>
        iRemoteClientInterface ifc;

        /// <summary>Requests go from client, on the thread of factory (the net's own).</summary>
        public NetUrb(iVirtualNet net, iVirtualDevice client, TaskFactory factory)
        {
            this.net = net;
            this.client = client;
            this.factory = factory;
        }

        public string VirtualPath { get; private set; }
        public string Title => ifc.Interface.Description.Title;
        public string Description => ifc.Interface.Description.Text;
        /// <summary>
        /// Listing names throws NotSupportedException; Property and Method look names up one at a
        /// time instead.
        /// </summary>
        public IEnumerable<string> Methods => throw new NotSupportedException();
        public IEnumerable<string> Properties => throw new NotSupportedException();
        public bool IsDisposed { get; private set; }

        public Task Init(string devicePath, string ifcName)
        {
            // Looks the device up in the net map. An unknown path gives null through ?., and Open
            // turns that null into InterfaceNotFoundException.
            return Open(devicePath, () => net.Map.getDevice(new NetPath(devicePath))?.getClientInterface(ifcName, client, SystemUser.Instance));
        }

        public Task InitNotExist(string devicePath, string ifcName, int vid)
        {
            // Builds the interface from the path's mail address and the given VID, without looking
            // the device up in the map.
            return Open(devicePath, () => RemoteInterfaceFactory.create(client, new MailAddress(new NetPath(devicePath)), vid, ifcName, SystemUser.Instance));
        }

        Task Open(string path, Func<iRemoteClientInterface> open)
        {
            // VirtualPath is set before the interface opens, so error messages name the path even
            // when the open fails.
            VirtualPath = path;
            // The returned task faults with InterfaceNotFoundException when open gives null;
            // otherwise ifc holds the opened interface.
            return factory.StartNew(() => { ifc = open() ?? throw new InterfaceNotFoundException(path); });
        }

        /// <summary>Null when the interface has no such property, as UrbDriver gives.</summary>
        public IUrbProperty Property(string name)
        {
            var desc = ifc.Interface.Description.Properties.getItem(name);
            return desc == null ? null : new Prop(this, desc);
        }

        /// <summary>Null when the interface has no such method, as UrbDriver gives.</summary>
        public IUrbMethod Method(string name)
        {
            var desc = ifc.Interface.Description.Methods.getItem(name);
            return desc == null ? null : new Meth(this, desc);
        }

        /// <summary>
        /// make gets the interface and both callbacks and builds the request; fill then sets its
        /// value or arguments before the send.
        /// </summary>
        Task<Instance> Send<T>(Func<iRemoteClientInterface, ReplyDelegate<T>, FailDelegate<T>, T> make, Action<T> fill) where T : iRequest<T>
        {
            // RunContinuationsAsynchronously keeps code awaiting this task from running inline on
            // the net's thread when a callback completes it.
            var done = new TaskCompletionSource<Instance>(TaskCreationOptions.RunContinuationsAsynchronously);
            factory.StartNew(() =>
            {
                // A null reply completes with null, otherwise with value.clone(). Every fail
                // callback becomes a TimeoutException whose message holds the path and the result
                // code. TrySet means whichever callback comes first decides the result.
                var request = make(ifc, (h, value, tag) => done.TrySetResult(value?.clone()),
                    (h, side, rc, tag) => done.TrySetException(new TimeoutException(VirtualPath + ": " + rc)));
                fill?.Invoke(request);
                request.send(Timeout, null);
            }).ContinueWith(t => done.TrySetException(t.Exception.InnerExceptions), TaskContinuationOptions.OnlyOnFaulted);
            return done.Task;
        }

        public Task DisposeAsync()
        {
            // IsDisposed turns true at once, before the interface is disposed on the net's thread.
            // Nothing is disposed if no interface was opened.
            IsDisposed = true;
            return factory.StartNew(() => ifc?.Dispose());
        }

        class Prop : IUrbProperty
        {
            readonly NetUrb urb;
            readonly iProperty desc;

            public Prop(NetUrb urb, iProperty desc)
            {
                this.urb = urb;
                this.desc = desc;
            }

            public PropertyInfo Info => new PropertyInfo(desc);
            /// <summary>
            /// Requests do not queue here, so the wrappers never report themselves busy or
            /// disposed.
            /// </summary>
            public bool IsBusy => false;
            public bool IsDisposed => false;

            /// <summary>
            /// A read is a get request with no fill step.
            /// </summary>
            public Task<Instance> Read() => urb.Send<iPropertyRequest>((i, r, f) => i.get(desc.Name, r, f), null);

            public async Task<T> Read<T>() where T : IUrbDeserializable, new()
            {
                var value = new T();
                value.DeserializeFrom(await Read());
                return value;
            }

            public async Task<T> ReadSimple<T>() where T : struct => (T)(await Read()).Value;

            /// <summary>
            /// A write is a set request whose value is copied from value; Write() with no argument
            /// hands null to copyFrom.
            /// </summary>
            public Task Write(Instance value = null) => urb.Send<iPropertyRequest>((i, r, f) => i.set(desc.Name, r, f), h => h.Value.copyFrom(value));

            public Task WriteSimple<T>(T value)
            {
                // CreateValue gives an instance of the property's described type; the simple value
                // is put into it and written as a whole.
                var inst = CreateValue();
                inst.Value = value;
                return Write(inst);
            }

            public Task Write<T>(T value) where T : IUrbSerializable
            {
                var inst = CreateValue();
                value.SerializeTo(inst);
                return Write(inst);
            }

            public Instance CreateValue() => desc.Type.instantiate();

            public void Dispose()
            {
            }
        }

        class Meth : IUrbMethod
        {
            readonly NetUrb urb;
            readonly iMethod desc;

            public Meth(NetUrb urb, iMethod desc)
            {
                this.urb = urb;
                this.desc = desc;
            }

            public MethodInfo Info => new MethodInfo(desc);
            public bool IsBusy => false;
            public bool IsDisposed => false;

            /// <summary>
            /// A null args leaves the request's arguments as they were created; otherwise they are
            /// copied from args.
            /// </summary>
            Task<Instance> IUrbMethod.Call(Instance args) => urb.Send<iMethodRequest>((i, r, f) => i.call(desc.Name, r, f), h => { if (args != null) h.Args.copyFrom(args); });

            public Task<Instance> Call<TArg>(TArg arg) where TArg : IUrbSerializable
            {
                var args = CreateArgs();
                arg.SerializeTo(args);
                // Call(Instance) is implemented explicitly, so it is reachable only through this
                // interface cast.
                return ((IUrbMethod)this).Call(args);
            }

            public async Task<TResult> Call<TArg, TResult>(TArg arg) where TArg : IUrbSerializable where TResult : IUrbDeserializable, new()
            {
                var ret = new TResult();
                // Call(arg) resolves to Call<TArg>, which yields the raw reply Instance that
                // TResult then deserializes.
                ret.DeserializeFrom(await Call(arg));
                return ret;
            }

            /// <summary>
            /// The arguments are a Tuple over the method's described argument list, and the return
            /// instance comes from the described return type.
            /// </summary>
            public Instance CreateArgs() => new Tuple(desc.Args);

            public Instance CreateReturn() => desc.RetType.instantiate();

            public void Dispose()
            {
            }
        }
    }
}
