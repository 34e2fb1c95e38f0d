/*
 * Binds the publisher service to a local device: the constructor looks up the PUB server interface
 * and attaches handlers for seven methods, and Dispose detaches them. Each handler reads
 * handle.Args, fills handle.RetValue and ends with handle.Method.reply. Enumeration pages through
 * Publisher.Feeds by cursor, status and control look subscriptions up by handle, and sub1 hands
 * creation to SubscriptionFactory, which must be set before a sub1 call arrives.
 */
using Tormeno.Net.FrontEnd;
using System;

namespace Tormeno.Net.Service.Publisher.Server
{
    partial class Server : iSyncObject, IDisposable
    {
        public Server(Publisher pub, iVirtualDevice dev)
        {
            this.Publisher = pub;
            Device = dev;

            install(Device);
        }

        /// <summary>
        /// Clearing Device after uninstall makes a second Dispose return early.
        /// </summary>
        public void Dispose()
        {
            if (Device == null)
                return;

            uninstall(Device);
            Device = null;
        }

        public Publisher Publisher { get; }

        public iVirtualDevice Device
        {
            get;
            private set;
        }

        /// <summary>
        /// Upper bound on feed descriptors in one enumerate reply; callers fetch the rest by
        /// passing back the returned cursor.
        /// </summary>
        public const int cMaxFeedDescriptorOnPacket = 10;
        public iServerInterface Interface { get; private set; }

        public iPublisherSubscriptionFactory SubscriptionFactory { get; set; }

        public iEventRequest Feed1_EventRequest { get; private set; }

        private void install(iVirtualDevice dev)
        {
            // When the device offers no PUB interface, ArgumentException is thrown, so the
            // constructor fails and no handlers are attached.
            Interface = (dev as iLocalDevice).getServerInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Pub));
            if (Interface == null)
                throw new ArgumentException(String.Format("Устройство {0} не поддерживает сервис PUB", dev.Description.Name));

            // Request object for the interface's feed1 event, created as the system user for the
            // device card's VID.
            Feed1_EventRequest = Interface.Events["feed1"].createRequest(SystemUser.Instance, null, dev.Card.VID);

            Interface.Methods["getCaps"].Call = handle =>
            {
                Publisher.getCapabilities().save(handle.RetValue);
                handle.Method.reply(handle);
            };

            Interface.Methods["enumerate"].Call = handle =>
            {
                // iter counts every feed visited, so the first cursor feeds are skipped and then
                // up to 10 are added. Example with 25 feeds: cursor 0 adds feeds 0–9 and breaks
                // with iter 10; cursor 10 adds 10–19 and returns 20; cursor 20 adds 20–24 and
                // returns 25.
                int iter = 0;
                int cursor = handle.Args["cursor"].Value;
                var feeds = handle.RetValue["feeds"] as Desc.ArrayInstance;
                foreach (Feeder f in Publisher.Feeds)
                {
                    if (iter++ < cursor)
                        continue;
                    Desc.Instance feed = feeds.add();
                    f.Feed.Descriptor.save(feed);
                    if (feeds.ItemsCount >= cMaxFeedDescriptorOnPacket)
                        break;
                }
                handle.RetValue["rc"].Value = 0;
                // When no feed remains past the cursor, no items are added and the returned cursor
                // is the total feed count.
                handle.RetValue["cursor"].Value = iter;
                handle.Method.reply(handle);
            };

            Interface.Methods["status"].Call = handle =>
            {
                // An unknown handle gives UnknownHandle and no status fields.
                var sub = Publisher.getSubscription((int)handle.Args["h"].Value);
                if (sub == null)
                {
                    handle.RetValue["rc"].Value = (int)eRC.UnknownHandle;
                }
                else
                {
                    sub.Status.save(handle.RetValue);
                    handle.RetValue["rc"].Value = 0;
                    // A nonzero lazy_ping also sends Ping to the subscription after its status has
                    // been saved into the reply.
                    if (handle.Args["lazy_ping"].Value != 0)
                        sub.command(eCommand.Ping, 0);
                }
                handle.Method.reply(handle);
            };

            Interface.Methods["sub1"].Call = handle =>
            {
                iPublisherSubscription sub;

                SubscriptionOption op = new SubscriptionOption();
                op.load(handle.Args["op"]);

                // The caller's session path is passed after swap() as the subscriber route; sub is
                // read only when the result is Ok.
                var result = SubscriptionFactory.make(
                    handle.Args["feed_name"].Value,
                    op,
                    handle.Args["pass"].Value,
                    handle.Args["start"].Value != 0,
                    handle.Session.Sender.Path.swap(),
                    out sub);

                handle.RetValue["rc"].Value = (int)result;
                if (result == eRC.Ok)
                {
                    handle.RetValue["handle"].Value = sub.Handle;
                }
                else
                {
                    // Any non-Ok result returns handle 0 beside the error code.
                    handle.RetValue["handle"].Value = 0;
                }
                handle.Method.reply(handle);
            };

            Interface.Methods["addTimeFilter"].Call = handle =>
            {
                handle.Method.reply(handle);
            };
            Interface.Methods["addCustomFilter"].Call = handle =>
            {
                handle.Method.reply(handle);
            };

            Interface.Methods["control"].Call = handle =>
            {
                var sub = Publisher.getSubscription((int)handle.Args["h"].Value);
                if (sub == null)
                {
                    handle.RetValue["rc"].Value = (int) eRC.UnknownHandle;
                }
                else
                {
                    // Control needs the subscription's password. A mismatch gives AccessDenied before
                    // any command runs.
                    if (!sub.checkPass(handle.Args["pass"].Value))
                    {
                        handle.RetValue["rc"].Value = (int)eRC.AccessDenied;
                    }
                    else
                    {
                        // The cmd argument is cast to eCommand and arg passed along; whatever
                        // command returns becomes rc.
                        handle.RetValue["rc"].Value =
                            sub.command((eCommand)(int)handle.Args["cmd"].Value, handle.Args["arg"].Value);
                    }
                }
                handle.Method.reply(handle);
            };
        }

        /// <summary>
        /// Detaches the same seven handlers by setting Call to null; with no Interface there is
        /// nothing to detach.
        /// </summary>
        private void uninstall(iVirtualDevice dev)
        {
            if (Interface == null)
                return;

            Interface.Methods["getCaps"].Call = null;
            Interface.Methods["enumerate"].Call = null;
            Interface.Methods["status"].Call = null;
            Interface.Methods["sub1"].Call = null;
            Interface.Methods["addTimeFilter"].Call = null;
            Interface.Methods["addCustomFilter"].Call = null;
            Interface.Methods["control"].Call = null;
        }
    }
}
