/*
 * Runs the client side of a push subscription as a state machine driven by periodic ticks. A
 * subscription starts in Subscribing, sends one subscribe request at a time, and moves to
 * Listening once the publisher returns "rcOk" and a handle. From then on, arriving messages are
 * checked against the last eight message ids, decoded into length-prefixed payloads and control
 * signals, and passed to the Listener. A LinkKeeper tracks link activity and sends pings. Link
 * loss, error replies and close signals move the subscription to Offline or Closed, and the
 * Listener is told through complete or exception.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;

namespace Tormeno.Net.Service.Push.Client {
    /// <summary>
    /// Timeouts in milliseconds added to the base subscription settings. Both constructors fill
    /// every field, either from defaults or from another object.
    /// </summary>
    public class ClientSubscriptionConf : SubscriptionConf {
        public ClientSubscriptionConf() {
            reset();
        }

        public ClientSubscriptionConf(ClientSubscriptionConf o) {
            copyFrom(o);
        }

        public int OfflineTimeoutMs { get; set; }
        public int PingTimeoutMs { get; set; }
        public int ConnectionTimeoutMs { get; set; }

        public void copyFrom(ClientSubscriptionConf c) {
            OfflineTimeoutMs = c.OfflineTimeoutMs;
            PingTimeoutMs = c.PingTimeoutMs;
            ConnectionTimeoutMs = c.ConnectionTimeoutMs;
            // The local timeouts are copied first, then the base class copies its own fields.
            base.copyFrom(c);
        }

        public void reset() {
            // Defaults: 30 s offline timeout, 14 s ping timeout and 10 s connection timeout.
            OfflineTimeoutMs = 30000;
            PingTimeoutMs = 14000;
            ConnectionTimeoutMs = 10000;
            base.reset();
        }
    }

    public class ClientSubscription : iClientSubscription, IDisposable, iLogger {

        private eSubscriptionState state;
        /// <summary>
        /// Set while a subscribe request has not yet been answered, so tick does not send a second
        /// one.
        /// </summary>
        private bool subscribe_pending;
        private ClientSubscriptionConf conf;
        /// <summary>
        /// Keeps the eight most recent message ids to catch repeated deliveries.
        /// </summary>
        private DupEliminator hist = new DupEliminator(8);

        public event Action<iClientSubscription, eSubscriptionState> onStateChanged;

        public ClientSubscription(PushSubscriptionService svc, iNetAddress addr, int vid, int feed_id, ClientSubscriptionConf cfg = null) {
            Service = svc;
            Address = addr;
            VID = vid;
            FeedID = feed_id;
            Logger = new LogNode(Service.Logger, string.Format("Subscription address:{0} feed:{1}", Address, FeedID));
            // A random 32-bit password is taken from the cryptographic generator. It is sent with
            // subscribe and with every control request.
            var pswBytes = new byte[4];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                rng.GetBytes(pswBytes);
            Password = BitConverter.ToInt32(pswBytes, 0);
            // The LinkKeeper must exist before Conf is assigned, because the Conf setter writes
            // its timeouts into it. Its ping callback sends a Ping control action.
            LinkKeeper = new LinkKeeper(30000, 14000, self => say(eAction.Ping));
            Conf = cfg ?? new ClientSubscriptionConf(svc.CommonConf);
            // The field is set directly, so no onStateChanged event fires for the starting state.
            state = eSubscriptionState.Subscribing;
        }

        public PushSubscriptionService Service { get; private set; }
        public int FeedID { get; }
        public iNetAddress Address { get; set; }
        public int VID { get; set; }
        public LinkKeeper LinkKeeper { get; }
        public int Password { get; private set; }
        public int Handle { get; private set; }
        public iSubscriptionReceiver Listener { get; set; }
        public ClientSubscriptionConf Conf
        {
            get { return conf; }
            set
                {
                // A null value falls back to the service's CommonConf object itself, not a copy.
                // Only the offline and ping timeouts are passed on to the LinkKeeper.
                conf = value ?? Service.CommonConf;
                LinkKeeper.OfflineTimeout = conf.OfflineTimeoutMs;
                LinkKeeper.PingTimeout = conf.PingTimeoutMs;
            }
        }

        public eSubscriptionState State {
            get { return state; }
            set {
               // The event fires only on a real change, so setting the same state twice notifies
               // no one.
               if (state == value) return;
               state = value;
               onStateChanged?.Invoke(this, state);
            }
        }

        public void _incoming(int mid, Desc.VariantInstance data) {
            // Any arrival counts as link activity, duplicates included.
            LinkKeeper.incoming();

            if (hist.incoming(mid))
            {
                if (Listener != null)
                    try {
                        decode(data.VariantValue, mid);
                    } catch (Exception ex) {
                        Listener.exception(this, new PacketParseException(this, mid, ex));
                    }
            } else {
                Logger.write(null, eLogType.Warn, "duplicate message " + mid);
            }

            // An explicit Ack goes out for duplicates too, so the publisher gets confirmation even
            // when its retry was dropped here.
            if (Conf.UseExplicitAck)
                say(eAction.Ack, mid);
        }
        
        public void Dispose() {
            // Returning when Service is null makes Dispose safe to call again. This matters
            // because service.unsubscribe calls Dispose a second time.
            if (Service == null) return;
            if (State == eSubscriptionState.Listening) {
                // The remote is told to unsubscribe only from Listening, with argument 4; other
                // states skip straight to cleanup.
                say(eAction.Unsubscribe, 4); // try signal remote
                Listener?.complete(this, eSubscriptionCloseReason.LocalSubscriberDisposed);
                State = eSubscriptionState.Closed;
            }
            Listener = null;
            var t = Service;
            // Service is cleared before unsubscribe is called, so the reentrant Dispose call
            // returns at once and the service just drops this entry from its list.
            Service = null;
            t.unsubscribe(this);
        }

        public iLogNode Logger { get; }

        public void tick(int dt) {
            // The LinkKeeper advances on every tick, whatever the state, so it can schedule pings
            // and judge the link.
            LinkKeeper.tick(dt);

            switch (state) {
            case eSubscriptionState.Subscribing:
            // One subscribe request at a time: a new one goes only after the last one is answered.
            if (subscribe_pending) break;
            subscribe_pending = true;
            Service.Driver.subscribe(this, Password, result => {
                subscribe_pending = false;
                var rc = result.getItem("rc");
                // Only the exact "rcOk" result makes the subscription live. Any other code is
                // reported as SubscribeException and the state becomes Offline.
                if (rc.Value == "rcOk")
                {
                    Handle = result.getItem("handle").Value;
                    State = eSubscriptionState.Listening;
                    Logger.write(null, eLogType.Trace, "Online, handle:" + Handle);
                }
                else
                {
                    Listener?.exception(this, new SubscribeException(rc));
                    State = eSubscriptionState.Offline;
                    Logger.write(null, eLogType.Warn, "Subscribing fault, rc:"+rc);
                }
            }, s => {
                // A transport failure also clears the pending flag and moves to Offline, reported
                // as LinkException.
                subscribe_pending = false;
                Listener?.exception(this, new LinkException(s));
                State = eSubscriptionState.Offline;
                Logger.write(null, eLogType.Warn, "Call method subscribe() fault, rc:" + s);
            });
            break;

            case eSubscriptionState.Listening:
            // When the LinkKeeper reports the link down, the remote is asked to unsubscribe with
            // argument 2 and the Listener is completed with LinkTimeout.
            if (!LinkKeeper.Online)
            {
                say(eAction.Unsubscribe, 2);
                Listener.complete(this, eSubscriptionCloseReason.LinkTimeout);
                State = eSubscriptionState.Offline;
                Logger.write(null, eLogType.Warn, "Offline by LinkKeeper");
            }
            break;

            // tick takes no action in these states; nothing here sends another subscribe request.
            case eSubscriptionState.Offline:
            case eSubscriptionState.Closed:
            break;

            default:
            throw new ArgumentOutOfRangeException();
            }
        }

        // Декодирует все пакеты из потока, передавая данные приёмнику, возвращает кол-во переданных сообщений
        private int decode(SerialStream src, int mid)
        {
            int cnt = 0;

            for (;;)
            {
                if (src.Empty) break;
                var code = src.pop_byte();

                // A leading byte of at most cMaxMessageDataLength (230) is a payload length. For
                // example, 0x03 followed by three bytes delivers those three bytes as one message.
                if (code <= PushSubscriptionService.cMaxMessageDataLength) {
                    var buf = new byte[code];
                    var rc = src.read(buf, 0, code);
                    // A stream that ends before the declared length throws, and _incoming reports
                    // that as a parse error.
                    if (rc != code) throw new Exception("Длинна сообщения меньше указанной");

                    Listener.data(this, mid, buf);
                    cnt++;
                } else if (code == 0xFF) {
                    // 0xFF is a ping from the publisher and is answered with Pong.
                    say(eAction.Pong);
                    continue;
                } else if (code == 0xFE) {
                    // 0xFE carries nothing and is skipped.
                    continue;
                } else if (code == 0xFD) {
                    // 0xFD (end of stream) and 0xFC (publisher closed) both complete the Listener
                    // and close the subscription. The loop still reads any bytes that follow.
                    Listener.complete(this, eSubscriptionCloseReason.Eof);
                    State = eSubscriptionState.Closed;
                    Logger.write(null, eLogType.Warn, "Closed by remote EOF signal");
                } else if (code == 0xFC) {
                    Listener.complete(this, eSubscriptionCloseReason.RemotePublisherClosed);
                    State = eSubscriptionState.Closed;
                    Logger.write(null, eLogType.Warn, "Closed by remote");
                } else throw new Exception(string.Format("Неизвестный код сигнала '{0}'", code));
            }

            return cnt;
        }

        // Посылка управляющих запросов
        private void say(eAction act, int arg = 0)
        {
            // Every control action carries the handle and password. A reply other than "rcOk"
            // completes the Listener with Fail and moves to Offline.
            Service.Driver.control(this, Password, act, arg, instance =>
            {
                if (instance.Value != "rcOk")
                {
                    Listener?.complete(this, eSubscriptionCloseReason.Fail);
                    State = eSubscriptionState.Offline;
                    Logger.write(null, eLogType.Warn, "Method control() return fault code: " + instance);
                }
            }, code =>
            {
                // A transport failure is only logged; the state does not change.
                Logger.write(null, eLogType.Warn, "Call control() method fault, rc: " + code);
            });
        }

        /// <summary>
        /// A fixed-size ring of recent ids. New ids are written at head and head moves backward, so
        /// a forward scan from head+1 visits the newest first.
        /// </summary>
        private class DupEliminator
        {
            int[] hist;
            int head = 0;
            int count = 0;

            public DupEliminator(int cap)
            {
                hist = new int[cap];
            }

            /// <summary>
            /// Only the counters are reset. Old values stay in the array but are never scanned,
            /// because contains reads just count entries.
            /// </summary>
            public void clear()
            {
                head = 0;
                count = 0;
            }

            // возвращает 'истина', если mid не дубликат и может обрабатываться
            public bool incoming(int mid)
            {
                if (contains(mid)) return false;
                add(mid);
                return true;
            }
        
            public void add(int mid)
            {
                // Example with capacity 8: head 0, add(5) stores at 0 and head becomes 7; add(6)
                // stores at 7 and head becomes 6. After eight adds head is back at 0, so the ninth
                // add overwrites the oldest id.
                hist[head] = mid;
                if (count < hist.Length) count++;
                head--;
                if (head < 0) head = hist.Length - 1;
            }

            public bool contains(int mid)
            {
                // Starting at head and stepping forward with wraparound, this checks the count
                // most recent slots. After add(5) and add(6), it checks slot 7 (6) and then slot 0
                // (5).
                int i = head;
                for (int t = 0; t < count; t++)
                {
                    if (++i >= hist.Length) i = 0;
                    if (hist[i] == mid) return true;
                }
                return false;
            }
        }

    }

}
