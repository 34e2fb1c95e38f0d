/*
 * Client-side transport for the push service: binds one remote Push interface on a virtual device
 * and keeps a request object for each of its three methods. The subscribe and control calls fill
 * the request's address and arguments from a subscription, attach reply and fail callbacks, and
 * send it. Incoming "push" events go back the other way: their handle, message id and payload are
 * unpacked and handed to the owning PushSubscriptionService, which routes them to the matching
 * subscription.
 */
using System;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;

namespace Tormeno.Net.Service.Push.Client {

    public class PushClientDriver : IDisposable
    {
        /// <summary>
        /// One request object per remote method is kept and reused, so each call overwrites that
        /// request's Address, arguments and OnComplete before sending.
        /// </summary>
        private iMethodRequest method_subscribe;
        private iMethodRequest method_control;
        private iMethodRequest method_getServiceStatus;

        public PushSubscriptionService Service { get; }

        public PushClientDriver(PushSubscriptionService svc, iVirtualDevice dev)
        {
            Service = svc;
            Device = dev;
            // The remote interface is the well-known Push interface on the given device, opened
            // with an empty path and the system user.
            var t = VirtualDeviceStuff.createRemoteInterface(dev, new NetPath(), WellKnownStuff.getInterfaceID(WellKnownInterface.Push), 0, SystemUser.Instance);
            
            method_getServiceStatus = t.call("getServiceStatus");
            method_subscribe = t.call("subscribe");
            method_control = t.call("control");

            // Every "push" event from the remote side is routed through incomingTranslation into
            // the owning service.
            t.fire("push").ListenEx += incomingTranslation;
        }

        public iVirtualDevice Device { get; private set; }

        public void Dispose()
        {
        }

        public void getServiceStatus(iNetAddress addr, Action<Desc.Instance> reply, Action<ResultCode> fail)
        {
            // Only the target address is set; this method sends no arguments.
            method_getServiceStatus.Address = addr;
            method_getServiceStatus.OnComplete = new ReplyReceiver<iMethodRequest>(reply, fail);
            method_getServiceStatus.send(null);
        }

        public void subscribe(iClientSubscription s, int psw, Action<Desc.Instance> reply, Action<ResultCode> fail)
        {
            method_subscribe.Address = s.Address;
            dynamic j = method_subscribe.Args.Value;
            j.feed_id = s.FeedID;
            j.subscriber_psw = psw;
            // The subscription's configuration is written into the "conf" item of the arguments,
            // next to the feed id and password set above.
            s.Conf.save(method_subscribe.Args.getItem("conf"));
            method_subscribe.OnComplete = new ReplyReceiver<iMethodRequest>(reply, fail);
            method_subscribe.send(null);
        }

        public void control(iClientSubscription s, int psw, eAction action, int arg, Action<Desc.Instance> reply, Action<ResultCode> fail)
        {
            method_control.Address = s.Address;
            dynamic j = method_control.Args.Value;
            // The handle is the one the publisher returned from a successful subscribe, and the
            // password must be the same one given to subscribe.
            j.h = s.Handle;
            j.sub_psw = psw;
            j.action = (int)action;
            j.arg = arg;
            method_control.OnComplete = new ReplyReceiver<iMethodRequest>(reply, fail);
            method_control.send(null);
        }

        private void incomingTranslation(iEventBroker sender, iNetAddress addr, int vid, Desc.Tuple args)
        {
            // Pulls the "h", "mid" and "data" items out of the event tuple and passes them with
            // the sender's address and id to the service, which picks the subscription by handle,
            // id and address.
            Service._incoming(addr, vid, (int)args.getItem("h").Value, (int)args.getItem("mid").Value, args.getItem("data") as Desc.VariantInstance);
        }

    }
}
