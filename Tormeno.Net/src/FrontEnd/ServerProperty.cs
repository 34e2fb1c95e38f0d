/*
 * Serves incoming get and set requests for one property. request checks that the command is
 * allowed and has a handler, builds a value object from the data factory, and for a set loads the
 * received payload into it. It then opens a pooled handle on the session and passes it to the Get
 * or Set handler. The handler answers later by calling one of the reply methods, which send the
 * answer, close the handle and return it to the pool.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Pkt;
using Tormeno.Net.URB;
using System;

namespace Tormeno.Net.FrontEnd
{
    public class ServerProperty : iServerProperty
    {
        private Pool<ServerPropertyHandle> hpool;

        public ServerProperty(iInterface host, iProperty desc = null)
        {
            this.Interface = host;
            this.Description = desc;

            // Handles are reused through the pool, so a handler must not keep one after replying.
            hpool = new Pool<ServerPropertyHandle>(100, () => new ServerPropertyHandle(this));
        }

        public iInterface Interface { get; private set; }
        public iProperty Description { get; private set; }

        public Action<iServerPropertyHandle> Get { get; set; }
        public Action<iServerPropertyHandle> Set { get; set; }

        public void reply(iServerPropertyHandle handle)
        {
            // Rejects a handle that is no longer Alive, such as one already answered.
            if (!handle.Alive)
                throw new ObjectDisposedException(handle.ToString());

            var h = (ServerPropertyHandle)handle;

            // A set is acknowledged with Ok only. A get sends the handle's Value, which the Get
            // handler is expected to have filled.
            if (h.Session.Command == eURBCommand.Set)
                h.Session.reply(eURBResultCode.Ok);
            else
                h.Session.reply((iPickler)new Pickle(h.Value));

            h.close();
            hpool.free(h);
        }

        /// <summary>
        /// Answers with a result code only, for errors or explicit status, and recycles the handle
        /// like the other overload.
        /// </summary>
        public void reply(iServerPropertyHandle handle, eURBResultCode result_code)
        {
            if (!handle.Alive)
                throw new ObjectDisposedException(handle.ToString());

            var h = (ServerPropertyHandle)handle;

            h.Session.reply(result_code);
            h.close();

            hpool.free(h);
        }

        #region iServerProperty Members

        public UDDB.AccessLevel AccessLevel { get { return Description.AccessLevel; } }

        public iCustomUrbDataHandler CustomDataHandler { get; set; }

        public void request(iServerSession ses)
        {
            // Commands other than Get and Set pass this switch unchecked and reach the Get branch
            // below.
            switch (ses.Command)
            {
                case eURBCommand.Get:
                    if (Get == null)
                    {
                        ses.reply(eURBResultCode.ItemNotImplemented);
                        return;
                    }
                    break;
                case eURBCommand.Set:
                    // Const properties refuse writes before the Set handler is checked.
                    if (Description.Const)
                    {
                        ses.reply(eURBResultCode.ReadonlyProperty);
                        return;
                    }
                    if (Set == null)
                    {
                        ses.reply(eURBResultCode.ItemNotImplemented);
                        return;
                    }
                    break;
            }

            var data = ses.Packet.URB().Data;
            var h = hpool.alloc();
            Instance inst;

            // On failure the handle goes straight back to the pool without being opened.
            if (!Interface.DataFactory.instantiatePropertyValue(ses.SenderVID, ses.ElementID, out inst))
            {
                hpool.free(h);
                ses.reply(eURBResultCode.UnknownDeviceID);
                return;
            }

            h.Value = inst;

            if (ses.Command == eURBCommand.Set)
            {
                try
                {
                    // The payload is rewound before loading, so it is read from its start whatever
                    // was read from it before.
                    data.ReadPosition = 0;
                    h.Value.load(data);
                }
                catch (Exception)
                {
                    hpool.free(h);
                    ses.reply(eURBResultCode.ArgsError);
                    return;
                }
                // The handle is opened only after a successful load, so the handler always sees a
                // decoded value.
                h.open(ses);
                Set(h);
            }
            else
            {
                h.open(ses);
                Get(h);
            }
        }

        #endregion
    }
}
