/*
 * Sends get or set requests for one client property through the interface's network point and
 * turns the replies into callbacks. The request itself is the pickler for setters, writing Value
 * into the packet; getters use a shared empty pickler. A single send borrows a pooled Session,
 * which receives the reply, delivery, failure and timeout events, reports them to OnComplete, then
 * closes the network session and returns itself to the pool. A multicast send instead uses a reply
 * stream that stays open for many replies. Address resolution failures are reported at once as
 * local failures.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Pkt;
using Tormeno.Net.URB;
using System;

namespace Tormeno.Net.FrontEnd
{
    public class PropertyRequest : iPropertyRequest, IDisposable, iPickler, iSlot
    {
        /// <summary>
        /// Sessions for single sends; each one is taken in send and handed back through release
        /// when the session closes.
        /// </summary>
        private Pool<Session> pool;

        ClientProperty property;

        public PropertyRequest(ClientProperty prop, iUser user, iNetAddress addr, int vid)
        {
            property = prop;
            Sender = user;
            Address = addr;
            VID = vid;
            // The factory passes this request to every new Session, so a pooled session always
            // reports to the request that owns the pool.
            pool = new Pool<Session>(100, () => new Session(this));

            Command = eURBCommand.Get;
        }

        /// <summary>
        /// Chains to the get constructor, then stores the value and switches the command to Set, so
        /// isSetter and pickle depend on using this overload.
        /// </summary>
        public PropertyRequest(ClientProperty prop, iUser user, iNetAddress addr, int vid, Instance value) : this(prop, user, addr, vid)
        {
            Value = value;
            Command = eURBCommand.Set;
        }

        #region impl iPropertyRequest

        public Instance Value { get; private set; }

        public iUser Sender { get; private set; }

        public iClientProperty Property { get { return property; } }

        public iNetAddress Address { get; set; }

        public Action<iPacket> CustomPacketPostProcessor { get; set; }

        public bool isSetter { get { return Command == eURBCommand.Set; } }
        public bool isGetter { get { return Command == eURBCommand.Get; } }

        public eURBCommand Command { get; private set; }

        public int VID { get; private set; }

        public iReplyReceiver<iPropertyRequest> OnComplete { get; set; }

        /// <summary>
        /// A timeout of 0 is passed on to the network point unchanged.
        /// </summary>
        public void send(object tag = null)
        {
            send(0, tag);
        }

        public void send(int timeout, object tag = null)
        {
            // The Tag is set on every allocation, because a reused Session still holds the tag
            // from its previous send.
            var h = pool.alloc();
            h.Tag = tag;

            try
            {
                // With no OnComplete the reply-free completer is passed, so nothing waits for an
                // answer; otherwise CustomPacketPostProcessor is passed, which may itself be null.
                Property.Interface.Point.request(Sender, Address, VID, this, isGetter ? (iPickler)null_pickler : this, h, timeout, OnComplete == null ? Stuff.ReplyFreePacketCompleter : CustomPacketPostProcessor);
            } catch (UnresolvedAddressException)
            {
                // The failure is reported with a null host and backpath, and it carries the
                // caller's tag directly rather than the session's.
                if (OnComplete != null)
                {
                    OnComplete.fail(null, eErrorSide.Local, new ResultCode(eNetResult.UnresolvedURL), null, tag);
                }
            }
        }

        public iReplyStream<iPropertyRequest> multicast(int timeout, iReplyReceiver<iReplyStream<iPropertyRequest>> receiver, object tag = null)
        {
            // The stream keeps the tag and receiver, and counts the replies for this one
            // multicast.
            PropertyReplyStream stream = new PropertyReplyStream(this, tag);
            stream.OnReceive = receiver;

            try
            {
                // The session returned by the network point is stored on the stream, so its
                // Dispose and timeout can close it later. When no receiver is given, the
                // reply-free completer is used.
                stream.Session = Property.Interface.Point.request(Sender, Address, VID, this, isGetter ? (iPickler)null_pickler : this, stream, timeout, receiver == null ? Stuff.ReplyFreePacketCompleter : null);
            } catch (UnresolvedAddressException)
            {
                if (receiver != null)
                {
                    receiver.fail(null, eErrorSide.Local, new ResultCode(eNetResult.UnresolvedURL), null, tag);
                }
            }

            // The stream is returned even after an unresolved address; its Session then stays
            // null.
            return stream;
        }

        public void Dispose()
        {
            OnComplete = null;
        }

        /// <summary>
        /// Both IDs are cast to byte, so an ID above 255 keeps only its low 8 bits.
        /// </summary>
        public byte InterfaceID { get { return (byte)Property.Description.Parent.ID; } }

        public byte ElementID { get { return (byte)Property.Description.ID; } }

        #endregion

        static NullabePickler null_pickler = new NullabePickler();

        #region impl iPickler

        /// <summary>
        /// Used only for setters; Value is set only by the setter constructor.
        /// </summary>
        public void pickle(SerialStream st)
        {
            Value.save(st);
        }

        #endregion

        /// <summary>
        /// Per-send reply handler. Every terminal path ends in close, which both closes the network
        /// session and returns this object to the owner's pool.
        /// </summary>
        public class Session : iClient
        {
            public Session(PropertyRequest host)
            {
                Host = host;
            }

            #region impl iClient

            public PropertyRequest Host { get; private set; }
            public object Tag { get; set; }

            public void reply(iClientSession ses, SerialStream data)
            {
                // Without a receiver the reply is simply dropped and the session recycled.
                if (Host.OnComplete == null)
                {
                    close(ses);
                    return;
                }

                if (ses.Command == eURBCommand.Set)
                {
                    // A set reply carries no data, so the receiver gets a null value.
                    Host.OnComplete.reply(Host, null, ses.SenderVID, ses.ReplyBackpath, Tag);
                }
                else if (ses.Command == eURBCommand.Get)
                {
                    Instance value;
                    // The reply is decoded by the sender's VID and the element ID from the reply
                    // session. When the factory knows no type for them, the failure is reported as
                    // UnknownDeviceID.
                    if (!Host.Property.Interface.DataFactory.instantiatePropertyValue(ses.SenderVID, ses.ElementID, out value))
                    {
                        Host.OnComplete.fail(Host, eErrorSide.Local, new ResultCode(eURBResultCode.UnknownDeviceID), ses.Packet.TRN().BPath, Tag);
                        close(ses);
                        return;
                    }

                    try
                    {
                        // Any exception while reading the payload is reported as ArgsError rather
                        // than thrown to the network layer.
                        value.load(data);
                    }
                    catch (Exception)
                    {
                        Host.OnComplete.fail(Host, eErrorSide.Local, new ResultCode(eURBResultCode.ArgsError), ses.Packet.TRN().BPath, Tag);
                        close(ses);
                        return;
                    }

                    Host.OnComplete.reply(Host, value, ses.SenderVID, ses.ReplyBackpath, Tag);
                }

                close(ses);
            }

            public void delivery(iClientSession ses)
            {
                // When the receiver's delivery callback returns true, the session stays open to
                // wait for the reply; otherwise the exchange ends at delivery.
                if (Host.OnComplete != null && Host.OnComplete.delivery(Host, ses.Packet.TRN().BPath, Tag))
                    return;

                close(ses);
            }

            public void fail(iClientSession ses, ResultCode rc)
            {
                if (Host.OnComplete != null)
                    Host.OnComplete.fail(Host, eErrorSide.Remote, rc, ses.Packet.TRN().BPath, Tag);

                close(ses);
            }

            public int timeout(iClientSession ses)
            {
                if (Host.OnComplete != null)
                {
                    // A positive value from the receiver extends the wait by that amount. Zero, a
                    // negative value or no receiver closes the session and returns -1.
                    int t = Host.OnComplete.timeout(Host, Tag);
                    if (t > 0)
                        return t;
                }

                close(ses);
                return -1;
            }

            #endregion

            private void close(iClientSession ses)
            {
                ses.close();
                Host.release(this);
            }
        }

        public void release(Session ses)
        {
            pool.free(ses);
        }

        /// <summary>
        /// Stream used by multicast; it decodes each reply the same way a single getter reply is
        /// decoded.
        /// </summary>
        private class PropertyReplyStream : ReplyStream<iPropertyRequest>
        {
            public PropertyReplyStream(iPropertyRequest host, object tag) : base(host, tag)
            {
            }

            public override eURBResultCode load_data(iClientSession ses, SerialStream data, out Instance value)
            {
                value = null;

                var request = Request as iPropertyRequest;

                // Setter replies have no payload and yield Ok with a null value.
                if (request.isGetter)
                {
                    if (!request.Property.Interface.DataFactory.instantiatePropertyValue(ses.SenderVID, ses.ElementID, out value))
                    {
                        return eURBResultCode.UnknownDeviceID;
                    }

                    try
                    {
                        value.load(data);
                    }
                    catch
                    {
                        return eURBResultCode.ArgsError;
                    }

                }

                return eURBResultCode.Ok;
            }
        }
    }
}
