/*
 * Holds one subscriber's state on the server: a generated handle, a password, the destination
 * address, a reader slot in the feed's transmit queue and a LinkKeeper that schedules pings. The
 * publisher drives it through checkPassword, control and onReply, and tick advances the link
 * timer. Dispose marks it Ghost when IsReadyToSend holds; otherwise it releases the queue reader
 * and marks it Void. Each status change raises onExistentialStatusChanged.
 */
using Tormeno.Net.Gears;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.FrontEnd;
using System;

namespace Tormeno.Net.Service.Push.Server {
    public partial class ServerSubscription : iSyncObject, iSender, iSubscriptionHandler, IDisposable, iResurgent {
        public const int cMaxMessageLength = 230;
        public ServerSubscription(iFeed feed, int psw, iNetAddress addr) {
            host = feed as Feed;
            password = psw;
            DestinationAddress = addr;
            SubscriptionHandle = host.Publisher._generateSubscriptionID();
            mid_counter = 0;
            existential_status = eResurgentExistentialStatus.Alive;

            // Int32.MinValue marks that no queue reader is held, and Dispose checks it before
            // removing one. A failed tryAddReader throws OverflowException, so a constructed
            // subscription always holds a reader.
            tx_que_handle = Int32.MinValue;
            if(!host.TxQueue.tryAddReader(out tx_que_handle)) {
                throw new OverflowException("Число подписчиков для PushFeed превысило лимит");
            }

            // Both option timeouts are multiplied by 1000 for the link keeper, and its callback
            // only queues a ping through sayPing(false).
            Link = new LinkKeeper(
                Feed.Option.CloseOfflineSubscriptionTimeout * 1000, 
                Feed.Option.PingTimeout * 1000,
                (LinkKeeper _) => {
                    sayPing(false);
            });
        }
        #region IDisposable
        public void Dispose() {
            // Only an Alive subscription is disposed; a Ghost stays Ghost and keeps its queue
            // reader on further Dispose calls.
            if(ExistentialStatus != eResurgentExistentialStatus.Alive) {
                return;
            }
            if(IsReadyToSend) {
                ExistentialStatus = eResurgentExistentialStatus.Ghost;
                return;
            }
            if(tx_que_handle != Int32.MinValue) {
                host.TxQueue.removeReader(tx_que_handle);
                tx_que_handle = Int32.MinValue;
            }
            ExistentialStatus = eResurgentExistentialStatus.Void;
        }
        #endregion

        #region iFeedSubscription
        public iFeed Feed { get { return host; } }
        public int SubscriptionHandle { get; }
        public iNetAddress DestinationAddress { get; set; }
        public LinkKeeper Link { get; }
        #endregion

        #region iSyncObject
        public void tick(int dt) {
            Link.tick(dt);
        }
        #endregion

        /// <summary>
        /// Queues the ping (or, answering the subscriber's ping, the pong) signal for the next
        /// event.
        /// </summary>
        void sayPing(bool pong = false) {
            if (pong) pong_pending = true;
            else ping_pending = true;
        }

        #region iResurgent
        public event Action<iResurgent> onExistentialStatusChanged;
        public eResurgentExistentialStatus ExistentialStatus {
            get {
                return existential_status;
            }
            private set {
                // Setting the same status again raises no event.
                if(existential_status == value) {
                    return;
                }
                existential_status = value;
                if(onExistentialStatusChanged != null) {
                    onExistentialStatusChanged(this);
                }
            }
        }
        bool iResurgent.relive() {
            return false;
        }

        #endregion

        #region iSubscriptionHandler

        bool iSubscriptionHandler.checkPassword(int psw) {
            return password == psw;
        }
        eResultCode iSubscriptionHandler.control(eAction act, int arg) {
            // Any control call, even one with an unknown action, counts as incoming traffic for
            // the link keeper and returns Ok.
            Link.incoming();
            if(act == eAction.Unsubscribe) {
                host.unsubscribe(this, arg);
                return eResultCode.Ok;
            }
            if(act == eAction.Ping) {
                sayPing(true);
                return eResultCode.Ok;
            }
            return eResultCode.Ok;
        }
        void iSubscriptionHandler.onReply(int mid, ResultCode rc) {
            // replied runs only when mid equals mid_counter, while rc updates the link on Ok, or
            // the fail counter otherwise, whichever message it answers.
            if (mid == mid_counter) replied(rc);
            if(rc.Ok) {
                Link.incoming();
            } else {
                ++fail_counter;
            }
        }
        #endregion

        int password;
        int mid_counter;

        int fail_counter;
        Feed host;
        int tx_que_handle;

        eResurgentExistentialStatus existential_status;
    }
}
