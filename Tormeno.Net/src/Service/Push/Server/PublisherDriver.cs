/*
 * Serves the push interface on the server side. Install binds handlers for getServiceStatus,
 * subscribe and control, and creates one reusable push event request that transmit fills and sends
 * for each message. Subscriptions that subscribe creates are kept in a dictionary by handle, and
 * control looks them up there. Replies, failures and timeouts of sent events are routed back to
 * them through a tuple tag that carries handle and message id. Install must run before transmit,
 * and uninstall, which Dispose also runs, detaches the handlers and disposes the event request.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Driver;
using Tormeno.Net.FrontEnd;
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.Push.Server {
    public class PublisherDriver : iDriver, iSyncObject, iTransmiter, IDisposable, iReplyReceiver<iEventRequest> {
        public PublisherDriver(PushPublisherService svc) {
            Service = svc;
        }
        public PushPublisherService Service { get; }

        public void Dispose() {
            iDriver self = this;
            self.uninstall();
        }
        /// <summary>
        /// Counts the subscriptions in the handle dictionary, which grows on each successful
        /// subscribe and shrinks only through removeSubscription.
        /// </summary>
        public int SubscriptionCount { get { return handlers.Count; } }
        public void removeSubscription(int subscription_handle) {
            handlers.Remove(subscription_handle);
        }
        #region iSyncObject
        void iSyncObject.tick(int dt) {
        }
        #endregion

        #region iTransmiter
        /// <summary>
        /// The single event request is reused: address, handle, message id and variant payload are
        /// overwritten before each send. The (handle, mid) tuple tag lets the reply callbacks find
        /// the subscription and the message.
        /// </summary>
        void iTransmiter.transmit(iSubscriptionHandler s, int mid, byte[] data) {
            event_publish.Address = s.DestinationAddress;

            event_publish.Args.Value.h = s.SubscriptionHandle;
            event_publish.Args.Value.mid = mid;

            VariantInstance vi = event_publish.Args.getItem("data").asVariant();
            vi.VariantValue.clear();
            vi.VariantValue.write(data, 0, data.Length);

            (event_publish as iRequest<iEventRequest>).send(new Tuple<int, int>(s.SubscriptionHandle, mid));

            // Statistics count payload bytes only; for example, a 100-byte message adds 100 to
            // bytes_sended and 1 to packet_sended.
            Service.Stat.bytes_sended = Service.Stat.bytes_sended + (uint)data.Length;
            Service.Stat.packet_sended = Service.Stat.packet_sended + 1;
        }
        #endregion

        #region iDriver
        int iDriver.Version { get { return 1; } }
        int iDriver.InterfaceID { get { return WellKnownStuff.getInterfaceID(WellKnownInterface.Push); } }
        iDriverManager iDriver.Host { get { return driver_manager; } }
        iServerInterface iDriver.Server { get { return server_interface; } }
        bool iDriver.Installed { get { return driver_installed; } }
        bool iDriver.Initialised { get { return true; } }

        /// <summary>
        /// The initiator runs before the method handlers are bound and before the event request
        /// exists.
        /// </summary>
        void iDriver.install(iDriverManager host, iServerInterface server, Func<iDriver, bool> initiator) {
            driver_manager = host;
            server_interface = server;
            if (initiator != null) {
                initiator(this);
            }
            server_interface.Methods.getItem("getServiceStatus").Call = (iServerMethodHandle h) => {
                Service.ServiceStatus.save(h.RetValue);
                h.Method.reply(h);
            };
            server_interface.Methods.getItem("subscribe").Call = (iServerMethodHandle h) => {
                int feed = h.Args.Value.feed_id;
                int user_psw = h.Args.Value.subscriber_psw;
                iFeed f = Service.getFeed(feed);
                // An unknown feed id yields rc 2, with no handle set.
                if (f == null) {
                    h.RetValue.Value.rc = 2;
                    h.Method.reply(h);
                    return;
                }
                // The feed creates the subscription; storing it by its handle is what lets control
                // and the reply callbacks reach it later.
                ServerSubscription sub = (f as Feed).subscribe(user_psw, h.Session.Sender);
                handlers.Add(sub.SubscriptionHandle, sub);
                h.RetValue.Value.rc = 0;
                h.RetValue.Value.handle = sub.SubscriptionHandle;
                h.Method.reply(h);
            };
            server_interface.Methods.getItem("control").Call = (iServerMethodHandle h) => {
                int sub_id = h.Args.Value.h;
                int user_psw = h.Args.Value.sub_psw;
                eAction action = (eAction)(int)h.Args.Value.action;
                int sub_arg = h.Args.Value.arg;

                iSubscriptionHandler s;
                // Control return codes: 3 for an unknown handle, 1 for a wrong password, otherwise
                // whatever the subscription's control returns.
                if(!handlers.TryGetValue(sub_id, out s)) {
                    h.RetValue.Value = 3;
                    h.Method.reply(h);
                    return;
                }
                if(!s.checkPassword(user_psw)) {
                    h.RetValue.Value = 1;
                    h.Method.reply(h);
                    return;
                }
                h.RetValue.Value = s.control(action, sub_arg);
                h.Method.reply(h);
            };
            event_publish = server_interface.Events.getItem("push").createRequest(SystemUser.Instance, null, 0);
            event_publish.OnComplete = this;
            driver_installed = true;
        }
        void iDriver.uninstall() {
            // The installed flag makes a second uninstall, or a Dispose after uninstall, do
            // nothing.
            if (!driver_installed) {
                return;
            }
            driver_installed = false;
            server_interface.Methods.getItem("getServiceStatus").Call = null;
            server_interface.Methods.getItem("subscribe").Call = null;
            server_interface.Methods.getItem("control").Call = null;
            event_publish.Dispose();
            event_publish = null;
        }
        #endregion

        #region iReplyReceiver<iEventRequest>
        /// <summary>
        /// The tag is the (handle, mid) tuple set in transmit; a reply for a handle no longer in
        /// the dictionary is dropped, otherwise it reaches the subscription as an Ok result.
        /// </summary>
        void iReplyReceiver<iEventRequest>.reply(iEventRequest request, Instance ret_value, int sender_vid, NetPath reply_backpath, object tag) {
            Tuple<int, int> tt = tag as Tuple<int, int>;
            iSubscriptionHandler h;
            if(handlers.TryGetValue(tt.Item1, out h)) {
                h.onReply(tt.Item2, ResultCode.makeOk());
            }
        }
        bool iReplyReceiver<iEventRequest>.delivery(iEventRequest request, NetPath backpath, object tag) {
            return true;
        }
        void iReplyReceiver<iEventRequest>.fail(iEventRequest request, eErrorSide side, ResultCode rc, NetPath backpath, object tag) {
            Tuple<int, int> tt = tag as Tuple<int, int>;
            iSubscriptionHandler h;
            if(handlers.TryGetValue(tt.Item1, out h)) {
                h.onReply(tt.Item2, rc);
            }
        }
        /// <summary>
        /// A timeout is passed on to the subscription as a timeout result, and the method returns
        /// 0.
        /// </summary>
        int iReplyReceiver<iEventRequest>.timeout(iEventRequest request, object tag) {
            Tuple<int, int> tt = tag as Tuple<int, int>;
            iSubscriptionHandler h;
            if(handlers.TryGetValue(tt.Item1, out h)) {
                h.onReply(tt.Item2, ResultCode.makeTimeout());
            }
            return 0;
        }
        #endregion

        private bool driver_installed;
        private iServerInterface server_interface;
        private iDriverManager driver_manager;
        private readonly Dictionary<int, iSubscriptionHandler> handlers = new Dictionary<int, iSubscriptionHandler>();
        private iEventRequest event_publish;
    }
}
