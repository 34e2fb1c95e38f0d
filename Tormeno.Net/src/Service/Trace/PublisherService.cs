/*
 * Publishes trace messages from a local device as a TRACE event sent to one destination address.
 * The constructor checks that the device has the Trace interface described and served, then
 * creates one event request that every later trace call refills and sends. Encoder.encode writes a
 * message's fields into the event's second argument, and the option word goes into the first
 * argument. Tracers made by makeTracer or by the extension methods keep subject, user, namespace
 * and object fixed, so callers only pass an action; the extensions build those fields from logins,
 * namespace strings or remote devices.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tormeno.Net.Service.Trace.Entities;


namespace Tormeno.Net.Service.Trace
{
    public class PublisherService : IDisposable
    {
        public iVirtualDevice HostDevice { get; private set; }
        public iNetAddress DestinationAddress { get; set; }
        iEventRequest event_trace;
        /// <summary>
        /// Id for the next trace message; it starts at 0 and grows by one after each send.
        /// </summary>
        int message_id;

        public PublisherService(iVirtualDevice sender, iNetAddress dest_addr)
        {
            this.HostDevice = sender;
            this.DestinationAddress = dest_addr;
            this.message_id = 0;
            if (sender.Net.Library.getInterface(0, WellKnownStuff.getInterfaceID(WellKnownInterface.Trace)) == null)
                throw new DescriptionDependeciesException("Не найдено описание интерфейса "+WellKnownStuff.getInterfaceName(WellKnownInterface.Trace));
            // Because of this cast the sender must be a local device, otherwise an
            // InvalidCastException is thrown before the null check is reached.
            iServerInterface server_if = ((iLocalDevice)sender).getServerInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Trace));
            if (server_if == null)
                throw new ArgumentException(string.Format("Устройство {0} не поддерживает сервис TRACE", sender.Description.Name));
            // This request is created once and reused by trace, and DestinationAddress is only
            // read at this point, so setting the property later does not change where this request
            // goes.
            this.event_trace = server_if.Events.getItem("trace").createRequest(SystemUser.Instance, dest_addr, sender.Card.VID);
           
        }

        public iTracer makeTracer(iUnionValue<eUserStatus> user, iUnionValue<eNamespaceOption> _namespace, iUnionValue<eObjectOption> _object)
        {
            // The subject is the host device's identity, and only user, namespace and object come
            // from the arguments.
            return new Tracer(this)
            {
                Subject = new SubjectField(new DeviceIdentity(this.HostDevice.Card)),
                User = user,
                Namespace = _namespace,
                Object = _object,
            };
        }

        public void trace(iUnionValue<eSubjectOption> subject, iUnionValue<eUserStatus> user, iUnionValue<eNamespaceOption> _namespace, iUnionValue<eActionOption> action, iUnionValue<eObjectOption> _object)
        {
            Message msg = new Message();
            msg.MID = message_id;
            msg.Timestamp = UrbClock.native2urbTime(DateTime.Now);
            msg.Subject = subject;
            msg.User = user;
            msg.Namespace = _namespace;
            msg.Action = action;
            msg.Object = _object;
            // Args[1] holds the encoded field bytes and Args[0] the option bits, and the same
            // argument objects are reused on every call.
            VariantInstance arg = ((VariantInstance)event_trace.Args[1]);
            arg.Length = 0; //Always clear arguments, because encoder ADD data, not set
            MessageOption mop = Encoder.encode(arg.VariantValue, msg);
            ((BitfieldInstance)event_trace.Args[0]).BitfieldValue = mop.save();
            ((iRequest<iEventRequest>)event_trace).send(null);
            // The id grows only after send returns, so if send throws, the next call reuses the
            // same id.
            message_id++;
        }

        public void Dispose()
        {
            // Because of the null-conditional call, a second Dispose does nothing.
            this.event_trace?.Dispose();
            this.event_trace = null;
        }

        /// <summary>
        /// A tracer bound to one service that keeps fixed fields; its Dispose has nothing to
        /// release.
        /// </summary>
        private class Tracer : iTracer, IDisposable
        {
            public Tracer(PublisherService srvc)
            {
                Service = srvc;
            }
            public void Dispose()
            {
            }

            public PublisherService Service { get; private set; }
            public iUnionValue<eSubjectOption> Subject { get;set; }
            public iUnionValue<eUserStatus> User { get; set; }
            public iUnionValue<eObjectOption> Object { get; set; }
            public iUnionValue<eNamespaceOption> Namespace { get; set; }
            public void trace(iUnionValue<eActionOption> act)
            {
                Service.trace(Subject, User, Namespace, act, Object);
            }
            /// <summary>
            /// obj is used for this call only, and the stored Object is left unchanged.
            /// </summary>
            public void trace(iUnionValue<eActionOption> act, iUnionValue<eObjectOption> obj)
            {
                Service.trace(Subject, User, Namespace, act, obj);
            }
        }

    }

    public static class PublisherExtension
    {
        /// <summary>
        /// Fields that are not given are filled with the shared EmptyField instances rather than
        /// null.
        /// </summary>
        public static iTracer makeTracer(this PublisherService svc, string local_user_login)
        {
            return svc.makeTracer(new LocalUserField(local_user_login), EmptyField<eNamespaceOption>.Instance, EmptyField<eObjectOption>.Instance);
        }
        public static iTracer makeTracer(this PublisherService svc, string local_user_login, string namespace_string)
        {
            return svc.makeTracer(new LocalUserField(local_user_login), new StringNamespaceField(namespace_string), EmptyField<eObjectOption>.Instance);
        }
        public static iTracer makeTracer(this PublisherService svc, string local_user_login, string namespace_string, DeviceIdentity object_id, NetPath relative_object_path)
        {
            return svc.makeTracer(new LocalUserField(local_user_login), new StringNamespaceField(namespace_string), new ObjectField(object_id, relative_object_path));
        }
        public static iTracer makeTracer(this PublisherService svc, string local_user_login, string namespace_string, iRemoteDevice _object)
        {
            // Object starts as null and is then filled by setObject, while the namespace stays the
            // given string.
            iTracer ret = svc.makeTracer(new LocalUserField(local_user_login), new StringNamespaceField(namespace_string), null);
            ret.setObject(_object);
            return ret;
        }
        public static iTracer makeTracer(this PublisherService svc, string local_user_login, iRemoteDevice _object)
        {
            // The namespace comes from the remote device itself with no fallback, so a device
            // without a namespace gives a namespace field holding null.
            iTracer ret = svc.makeTracer(new LocalUserField(local_user_login), null, null);
            ret.setObject(_object);
            ret.setNamespace(_object);
            return ret;
        }
        public static void setNamespace(this iTracer self, iRemoteDevice obj, string fallback_namespace = null)
        {
            string object_ns = obj.InstanceCard.InfraID.Namespace;
            // For example, a null or empty InfraID namespace with fallback "lab" gives "lab",
            // while a device namespace "plant" is used whatever the fallback is.
            string use_ns = string.IsNullOrEmpty(object_ns) ? fallback_namespace : object_ns;
            self.Namespace = new StringNamespaceField(use_ns);
        }
        public static void setObject(this iTracer self, iRemoteDevice obj)
        {
            // The object path is relative: it is looked up on the remote device's map from the
            // host device's virtual path to the remote device's virtual path.
            NetPath op = obj.Map.findPath(self.Service.HostDevice.VirtualPath, obj.VirtualPath);
            self.Object = new ObjectField(new DeviceIdentity(obj.Card), op);
        }
        public static void trace(this iTracer self, iGlobalAction act)
        {
            // A null action is rejected before any field or message is built.
            if (act == null)
                throw new ArgumentNullException(nameof(act));
            self.trace(new GlobalActionField(act));
        }
    }
}
