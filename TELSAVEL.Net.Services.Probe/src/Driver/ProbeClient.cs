/*
 * Drives one probe device's Probe interface. init binds four reusable method requests and two
 * events. Each public call fills its request's arguments and sends it, and the shared Receiver
 * invokes the callback carried as the tag with the reply or the error. Profile users are
 * registered by name and stay through rebinding. openProfile maps each returned handle to a name,
 * and the notice and frame listeners use that map to route device traffic once it is shown to come
 * from the bound address and vid. Calls made before a successful init answer at once with an Abort
 * code.
 */
namespace TELSAVEL.Net.Services.Probe.Driver
{
    using System;
    using System.Collections.Generic;
    using Tormeno.Net;
    using Tormeno.Net.Desc;
    using Tormeno.Net.FrontEnd;
    using Tormeno.Net.Libs;
    using Tormeno.Net.Log;
    using Tuple = Tormeno.Net.Desc.Tuple;

    /// <summary>
    /// Client of the Probe interface (uddb/Probe.ifc) of one probe device. One reusable request per
    /// method: the arguments are written just before each send and the caller's callback travels as
    /// the request tag. Notices and message frames from the device come as the events "notice" and
    /// "frame" and go to the iProbeDriverUser registered under the profile name that the handle was
    /// opened with.
    /// </summary>
    public class ProbeClient : IDisposable, iLogger
    {
        public ProbeClient(iLogNode parent_log)
        {
            Logger = new LogNode(parent_log, "Probe client");
        }

        public iLogNode Logger { get; private set; }

        /// <summary>
        /// Remote Probe interface of the device; null until init.
        /// </summary>
        public iRemoteClientInterface Interface { get; private set; }

        /// <summary>
        /// Binds the client to the device's Probe interface; a second call (the device changed its
        /// vid) drops the old requests and listeners first. Registered profiles stay.
        /// </summary>
        public bool init(iRemoteClientInterface iface)
        {
            // Rebinding starts from a clean state: old listeners are removed, the requests and the
            // old interface are disposed, and handle bindings are cleared, because those handles
            // belong to the previous binding.
            release();
            if (iface == null) return false;
            Interface = iface;

            mtd_open = iface.call("openProfile");
            mtd_start = iface.call("start1Profile");
            mtd_control = iface.call("control");
            mtd_status = iface.call("getProfileStatus");
            ev_notice = iface.fire("notice");
            ev_frame = iface.fire("frame");

            // All six members are required. If any is missing, release also disposes the iface
            // just stored, so on false the client is unbound and iface has already been disposed.
            if (mtd_open == null || mtd_start == null || mtd_control == null || mtd_status == null || ev_notice == null || ev_frame == null)
            {
                Logger.write(this, eLogType.Error, "Интерфейс Probe устройства " + iface.Address + " не содержит нужных методов и событий");
                release();
                return false;
            }

            mtd_open.OnComplete = receiver;
            mtd_start.OnComplete = receiver;
            mtd_control.OnComplete = receiver;
            mtd_status.OnComplete = receiver;

            ev_notice.ListenEx += noticeListener;
            ev_frame.ListenEx += frameListener;
            return true;
        }

        public void Dispose()
        {
            release();
            // Unlike release, Dispose also forgets the registered users.
            users.Clear();
            handles.Clear();
        }

        #region profiles

        public void registerProfile(iProbeDriverUser user, string name)
        {
            if (user == null) throw new ArgumentNullException("user");
            // Dictionary.Add means that registering the same name twice, or a null name, throws
            // instead of replacing the user.
            users.Add(name, user);
        }

        public void unregisterProfile(string name)
        {
            // The name's handles are forgotten too, so later traffic under them ends in userOf
            // with a trace entry.
            users.Remove(name);
            dropHandlesOf(name);
        }

        /// <summary>
        /// Opens (with create, makes) the profile by name; the reply gives its handle and flags. The
        /// handle is bound to the name, so what the device sends under it reaches that profile.
        /// </summary>
        public void openProfile(Action<ProbeResultCode, int, ProfileFlags> callback, string name, uint pass, bool create)
        {
            // Unbound client: the callback runs synchronously with Abort, handle 0 and empty
            // flags, and nothing is sent.
            if (mtd_open == null) { callback(notBound(), 0, new ProfileFlags()); return; }
            mtd_open.Args["name"].Value = name;
            mtd_open.Args["pass"].Value = (long)pass;
            mtd_open.Args["create"].Value = create ? 1 : 0;
            send(mtd_open, (rc, ret) =>
            {
                // On transport failure, Ok stands only as a placeholder profile code, and the
                // handle is 0.
                if (!rc.Ok) { callback(new ProbeResultCode(rc, eProfileResultCode.Ok), 0, new ProfileFlags()); return; }
                var prc = (eProfileResultCode)asLong(ret.getItem("rc"));
                var handle = (int)asLong(ret.getItem("handle"));
                var flags = new ProfileFlags((ushort)asLong(ret.getItem("flags")));
                // Only a successful open binds the handle. Example: opening "A" returns handle 3,
                // so handles is {3:A}. Reopening returns 5, so 3 is dropped and handles becomes
                // {5:A}; through this path a name keeps at most one handle.
                if (prc == eProfileResultCode.Ok)
                {
                    dropHandlesOf(name);
                    handles[handle] = name;
                }
                callback(new ProbeResultCode(rc, prc), handle, flags);
            });
        }

        public void start1Profile(Action<ProbeResultCode> callback, int handle, uint pass, ProfileConfig pc, TranslaterConfig tc)
        {
            if (mtd_start == null) { callback(notBound()); return; }
            mtd_start.Args["h"].Value = handle;
            mtd_start.Args["pass"].Value = (long)pass;
            // pc and tc write themselves into the request's structured arguments. The tc argument
            // must be a StructInstance, or the cast throws.
            pc.save(mtd_start.Args["pc"]);
            tc.save((StructInstance)mtd_start.Args["tc"]);
            send(mtd_start, (rc, ret) => callback(rcOf(rc, ret)));
        }

        public void controlProfile(Action<ProbeResultCode> callback, int handle, uint pass, eProfileAction action, int arg)
        {
            if (mtd_control == null) { callback(notBound()); return; }
            mtd_control.Args["h"].Value = handle;
            mtd_control.Args["pass"].Value = (long)pass;
            mtd_control.Args["action"].Value = (int)action;
            mtd_control.Args["arg"].Value = arg;
            send(mtd_control, (rc, ret) => callback(rcOf(rc, ret)));
        }

        public void getProfileStatus(Action<ProbeResultCode, ProfileStatusResult> callback, int handle)
        {
            if (mtd_status == null) { callback(notBound(), null); return; }
            mtd_status.Args["h"].Value = handle;
            send(mtd_status, (rc, ret) =>
            {
                var prc = rcOf(rc, ret);
                // The status is built from the whole reply only when both the transport and the
                // profile code are good; otherwise the callback gets null.
                callback(prc, prc.Ok ? new ProfileStatusResult(ret) : null);
            });
        }
        #endregion

        #region incoming

        void noticeListener(iEventBroker sender, iNetAddress addr, int vid, Tuple args)
        {
            // Events from another address or vid are ignored before any field is read. asLong
            // throws if h, note or arg is missing or not an integer.
            if (!fromDevice(addr, vid)) return;
            var user = userOf((int)asLong(args["h"]));
            if (user == null) return;
            user.incomingNotice((eProfileNotice)asLong(args["note"]), (int)asLong(args["arg"]));
        }

        /// <summary>
        /// A frame holds one or more messages back to back, each in the layout of Message.save.
        /// </summary>
        void frameListener(iEventBroker sender, iNetAddress addr, int vid, Tuple args)
        {
            if (!fromDevice(addr, vid)) return;
            var handle = (int)asLong(args["h"]);
            var user = userOf(handle);
            if (user == null) return;
            var fid = (int)asLong(args["fid"]);
            var path = addr is MailAddress ? (addr as MailAddress).Path : null;
            var list = new List<IncomingMessage>();
            try
            {
                var st = ((VariantInstance)args["data"]).VariantValue;
                // Messages are read back to back until the stream is empty. A false from load is
                // turned into a parse error.
                while (!st.Empty)
                {
                    var msg = new IncomingMessage(vid, path, fid);
                    if (!msg.load(st)) throw new Exception("Длина данных сообщения меньше указанной");
                    list.Add(msg);
                }
            }
            catch (Exception e)
            {
                // A parse error is reported once, with the sender, handle and frame id. The
                // messages read before the error are still delivered afterwards, in order.
                user.exception(new ParseFrameException(e) { SenderAddress = addr, SenderVid = vid, ProfileHandle = handle, FrameID = fid });
            }
            foreach (var msg in list) user.incomingMessage(msg);
        }

        /// <summary>
        /// The back path of an event may end in a zero step (the device's own direction) that the
        /// forward address has not, so mail paths are compared normalized.
        /// </summary>
        bool fromDevice(iNetAddress addr, int vid)
        {
            // Both the vid and the address must match the bound interface; a client with no
            // interface accepts nothing.
            if (Interface == null || vid != Interface.VID || Interface.Address == null) return false;
            var own = Interface.Address as MailAddress;
            var from = addr as MailAddress;
            if (own != null && from != null)
                return NetPathStuff.normalize(own.Path).Equals(NetPathStuff.normalize(from.Path));
            return Interface.Address.Equals(addr);
        }

        iProbeDriverUser userOf(int handle)
        {
            string name;
            iProbeDriverUser user;
            // A handle with no bound name, or a name whose user is no longer registered, yields
            // null with a trace entry, and the caller drops the data.
            if (!handles.TryGetValue(handle, out name) || !users.TryGetValue(name, out user))
            {
                Logger.write(this, eLogType.Trace, "Данные для неизвестного профиля, handle:" + handle);
                return null;
            }
            return user;
        }
        #endregion

        #region internal

        internal static long asLong(Instance inst)
        {
            long v;
            // Also used by the status types: a missing item or a non-integer value throws
            // InvalidCastException instead of defaulting to zero.
            if (inst == null || !inst.tryCastToLong(out v)) throw new InvalidCastException("Ожидалось целое значение: " + inst);
            return v;
        }

        static ProbeResultCode notBound()
        {
            return new ProbeResultCode(eNetResult.Abort, eProfileResultCode.Ok);
        }

        static ProbeResultCode rcOf(ResultCode rc, Instance ret)
        {
            if (!rc.Ok) return new ProbeResultCode(rc, eProfileResultCode.Ok);
            var item = ret.getItem("rc");
            // A reply that has an rc field is read as a structure; otherwise the reply itself is
            // taken as the integer code.
            return new ProbeResultCode(rc, (eProfileResultCode)asLong(item ?? ret));
        }

        void send(iMethodRequest req, Action<ResultCode, Instance> done)
        {
            // The address is set on every send. The requests exist only while Interface is set,
            // and every caller checks its request for null first.
            req.Address = Interface.Address;
            req.send(done);
        }

        void dropHandlesOf(string name)
        {
            var old = new List<int>();
            // Keys are gathered first because a Dictionary cannot be changed while it is being
            // enumerated.
            foreach (var kv in handles) if (kv.Value == name) old.Add(kv.Key);
            foreach (var h in old) handles.Remove(h);
        }

        void release()
        {
            if (ev_notice != null) ev_notice.ListenEx -= noticeListener;
            if (ev_frame != null) ev_frame.ListenEx -= frameListener;
            if (mtd_open != null) mtd_open.Dispose();
            if (mtd_start != null) mtd_start.Dispose();
            if (mtd_control != null) mtd_control.Dispose();
            if (mtd_status != null) mtd_status.Dispose();
            if (Interface != null)
            {
                // The client interface holds the event servers installed on the host point.
                var ci = Interface.Interface;
                // The inner client interface is read before the remote interface is disposed, and
                // is disposed after it.
                Interface.Dispose();
                if (ci != null) ci.Dispose();
            }
            // Nulling every member turns a repeated release into only clearing handles; both init
            // and Dispose call it.
            mtd_open = mtd_start = mtd_control = mtd_status = null;
            ev_notice = ev_frame = null;
            Interface = null;
            handles.Clear();
        }

        /// <summary>
        /// Hands each reply, failure or timeout to the callback that travelled as the tag.
        /// </summary>
        class Receiver : iReplyReceiver<iMethodRequest>
        {
            /// <summary>
            /// Every reply is reported with an Ok transport code; the callback reads the
            /// profile-level result from ret_value.
            /// </summary>
            public void reply(iMethodRequest request, Instance ret_value, int sender_vid, NetPath reply_backpath, object tag)
            {
                (tag as Action<ResultCode, Instance>)?.Invoke(ResultCode.makeOk(), ret_value);
            }

            public bool delivery(iMethodRequest request, NetPath backpath, object tag)
            {
                return true;
            }

            /// <summary>
            /// Failures and timeouts pass a null instance, so each callback checks the code before
            /// reading the reply.
            /// </summary>
            public void fail(iMethodRequest request, eErrorSide side, ResultCode rc, NetPath backpath, object tag)
            {
                (tag as Action<ResultCode, Instance>)?.Invoke(rc, null);
            }

            public int timeout(iMethodRequest request, object tag)
            {
                (tag as Action<ResultCode, Instance>)?.Invoke(new ResultCode(eNetResult.Timeout), null);
                return 0;
            }
        }

        readonly Receiver receiver = new Receiver();
        /// <summary>
        /// users maps a profile name to its receiver and survives rebinding. handles maps a device
        /// handle to a profile name and is cleared by release.
        /// </summary>
        readonly Dictionary<string, iProbeDriverUser> users = new Dictionary<string, iProbeDriverUser>();
        readonly Dictionary<int, string> handles = new Dictionary<int, string>();

        iMethodRequest mtd_open;
        iMethodRequest mtd_start;
        iMethodRequest mtd_control;
        iMethodRequest mtd_status;
        iEventBroker ev_notice;
        iEventBroker ev_frame;
        #endregion
    }
}
