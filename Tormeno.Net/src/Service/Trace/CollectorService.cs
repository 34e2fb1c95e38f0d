/*
 * Listens for trace events on an echo of the master hub, decodes each event's two arguments into a
 * Message and raises OnMessage with the result. The private constructor sets up the remote trace
 * interface and the echo subscription; the public one adds the context used to build message
 * fields.
 */
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Gears;
using Tormeno.Net.Proto;
using Tormeno.Net.Service.Trace.Entities;
using System;

namespace Tormeno.Net.Service.Trace
{
    public class CollectorService : IDisposable
    {
        iEchoSubscriber echo_subscriber;
        int echo_id;
        iRemoteClientInterface trace_interface;
        iEventBroker trace_event;
        public event Action<CollectorService, ReceivedMessage> OnMessage;

        CollectorService(iVirtualNet net, int listening_echo = 1)
        {
            Net = net;
            // Fails early, before anything is created, when the library lacks the trace interface
            // description.
            if (Net.Library.getInterface(0, WellKnownStuff.getInterfaceID(WellKnownInterface.Trace)) == null) throw new Desc.DescriptionDependeciesException("Не найдено описание интерфейса " + WellKnownStuff.getInterfaceName(WellKnownInterface.Trace), null);
            trace_interface = Net.MasterHub.createRemoteInterface(listening_echo, WellKnownStuff.getInterfaceID(WellKnownInterface.Trace), 0,
                SystemUser.Instance);
            trace_event = trace_interface.fire("trace");
            trace_event.Server.Event = eventTrace;
            echo_subscriber = Net.MasterHub.Echo.createSubscriber();
            // Set after the subscriber exists; since echo_id starts at 0, an echo of 0 leaves
            // nothing subscribed.
            ListeningEcho = listening_echo;
        }

        
        

        public CollectorService(iVirtualNet net, 
            Desc.Profile.GlobalActionLibrary lib = null, 
            int listening_echo = 1, 
            iReceiverContext message_fields_factory = null) : this(net, listening_echo)
        {
            MessageFieldsFactory = message_fields_factory;
            // Without a given context, one is built around lib, or around a new library over
            // net.Library.
            if (MessageFieldsFactory == null)
            {
                ReceiverContext ctx = new ReceiverContext();
                ctx.GlobalActionLibrary = lib ?? new Desc.Profile.GlobalActionLibrary(net.Library);
                ctx.GlobalActionLibrary.ExceptionLog.defferedThrow();
                MessageFieldsFactory = ctx;
            }
        }

        public iReceiverContext MessageFieldsFactory { get; set; }
        
        public iVirtualNet Net { get; private set; }

        public int ListeningEcho
        {
            get { return echo_id; }
            set { if (value == echo_id) return; echo_subscriber.unsubscribe(echo_id); echo_id = value; echo_subscriber.subscribe(echo_id); }
        }

        /// <summary>
        /// Each field is nulled after disposal, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            echo_subscriber?.Dispose(); echo_subscriber=null;
            trace_interface?.Dispose(); trace_interface=null;
            trace_event?.Dispose(); trace_event=null;
        }

        void eventTrace(iServerEventHandle server)
        {
            ReceivedMessage msg = new ReceivedMessage(this);

            msg.SenderPath = server.Session.Packet.TRN().BPath;
            MessageOption op = new MessageOption((uint)((Desc.BitfieldInstance)server.Args[0]).BitfieldValue);
            // Decode errors go to the message's log instead of escaping, and the reply is sent in
            // finally whatever happens. OnMessage still fires, with Message left unset if decoding
            // threw.
            try
            {
                msg.Message = Encoder.decode(op, ((Desc.VariantInstance)server.Args[1]).VariantValue, MessageFieldsFactory, msg.ExceptionLog);
            }
            catch (Exception ex) { msg.ExceptionLog.addException(ex); }
            finally { server.Event.reply(server); }

            OnMessage?.Invoke(this, msg);
        }
    }
}
