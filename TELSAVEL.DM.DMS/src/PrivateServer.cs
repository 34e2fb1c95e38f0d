/*
 * Exposes nine named remote methods (status, configuration reset, object control, role change,
 * history and trace query or clear, identity resolution) by binding handlers into the server's
 * method table on install and unbinding the same nine on uninstall. Each handler reads arguments
 * from its method handle, calls into the DM instance or its Dependencies stores, fills the
 * handle's return value and answers through h.Method.reply. Store queries are asynchronous, so
 * their reply is sent from the store's callback. If the store call itself throws, the exception is
 * logged and answered with an error code. Server is null until install runs, so install must come
 * before any uninstall.
 */
using System;
using Tormeno.Net.Driver;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Desc;
using Tormeno.Net;
using Tormeno.Net.Log;

using Tormeno.Net.Driver.RCU;
using TELSAVEL.DM.DMS.Conf;

namespace TELSAVEL.DM.DMS
{
    class PrivateServer : iDriver, iSyncObject, iLogger
    {
        /// <summary>
        /// Log output goes to a child node named "server" under the DM's system log.
        /// </summary>
        public PrivateServer(DM dm)
        {
            DM = dm;
            Logger = new LogNode(DM.SystemLog, "server");
        }

        public DM DM { get; }
        public int Version { get { return 1; } }
        public int InterfaceID { get { return 0xFF; } }
        public iServerInterface Server { get; private set; } = null;
        public iDriverManager Host { get; private set; } = null;
        public bool Installed { get; private set; } = false;
        public bool Initialised { get; private set; } = false;
        public iLogNode Logger { get; }

        /// <summary>
        /// Host and Server are assigned before the initiator runs, so the initiator already sees
        /// them. The nine method slots are then looked up by name and given their handlers.
        /// </summary>
        public void install(iDriverManager host, iServerInterface server, Func<iDriver, bool> initiator)
        {
            Host = host;
            Server = server;
            if (initiator != null)
                initiator(this);

            Server.Methods.getItem("getInternalStatus").Call = getInternalStatus;
            Server.Methods.getItem("resetConfToDefault").Call = resetConfToDefault;

            Server.Methods.getItem("control").Call = control;
            Server.Methods.getItem("changeRole").Call = changeRole;

            Server.Methods.getItem("queryHistory").Call = queryHistory;
            Server.Methods.getItem("clearHistory").Call = clearHistory;

            Server.Methods.getItem("resolveIdentity").Call = resolveIdentity;
            Server.Methods.getItem("queryTrace").Call = queryTrace;
            Server.Methods.getItem("clearTrace").Call = clearTrace;
        }

        /// <summary>
        /// Clears exactly the slots set in install, so later calls to these names reach no handler
        /// here.
        /// </summary>
        public void uninstall()
        {
            Server.Methods.getItem("getInternalStatus").Call = null;
            Server.Methods.getItem("resetConfToDefault").Call = null;

            Server.Methods.getItem("control").Call = null;
            Server.Methods.getItem("changeRole").Call = null;

            Server.Methods.getItem("queryHistory").Call = null;
            Server.Methods.getItem("clearHistory").Call = null;

            Server.Methods.getItem("resolveIdentity").Call = null;
            Server.Methods.getItem("queryTrace").Call = null;
            Server.Methods.getItem("clearTrace").Call = null;
        }

        public void tick(int dt)
        {
        }

        /// <summary>
        /// Gates control requests. The request's "h" bitfield value is multiplied by the command
        /// number and XORed with a fixed key. The result must equal the caller-supplied safe_code,
        /// so a code made for one object or command fails for any other.
        /// </summary>
        bool checkControlCapture(Tormeno.Net.Desc.Tuple args)
        {
            long key = 1213679690L;
            long bits = (args["h"] as BitfieldInstance).BitfieldValue;
            // Multiplication binds tighter than XOR, so this is key ^ (bits * cmd); the long
            // result is then cut to its low 32 bits before the comparison.
            int code = (int)(key ^ bits * (int)args.Value.cmd);
            return code == (int)args.Value.safe_code;
        }

        void getInternalStatus(iServerMethodHandle h)
        {
            // A null status means the dependencies cannot report one, and it is answered with
            // UnsupportedServer instead of a value.
            var state = DM.Dependencies.getInternalStatus();

            // err_code
            if (state == null)
            {
                h.Method.reply(h, eURBResultCode.UnsupportedServer);
                return;
            }

            h.RetValue.copyFrom(state);

            // reply
            h.Method.reply(h);
        }

        void resetConfToDefault(iServerMethodHandle h)
        {
            // Rebuilds the default configuration in the config store from this device's card CID
            // and its network library.
            Configuration.generateDefaultConf(DM.Dependencies.CfgStore, ((Tormeno.Net.FrontEnd.iDevice)DM.Self).Card.CID, ((iNetDevice)DM.Self).Net.Library);

            // A nonzero "reboot" argument asks the configuration repository to reboot after the
            // reset. The return value is 1 whether or not a reboot was requested.
            if ((int)h.Args["reboot"].Value != 0)
                DM.Conf.Repo.reboot();

            // err_code
            h.RetValue.Value = 1;
            h.Method.reply(h);
        }

        void control(iServerMethodHandle h)
        {
            // A failed capture check answers 5 and never reaches controlObject.
            if (!checkControlCapture(h.Args))
            {
                h.RetValue.Value = 5;
                h.Method.reply(h);
                return;
            }

            // The integer result of controlObject is returned to the caller as is; the third
            // argument is passed as null.
            h.RetValue.Value = (int)DM.controlObject(new Handle(h.Args["h"]), (eCommand)(int)h.Args.Value.cmd, null);
            h.Method.reply(h);
        }

        void changeRole(iServerMethodHandle h)
        {
            // With no role-change handler registered, the request answers 0. Otherwise the
            // handler's bool becomes 1 or 0.
            if (DM.onChangeRoleRequest == null)
                h.RetValue.Value = 0;
            else
                h.RetValue.Value = DM.onChangeRoleRequest((eRole)(int)h.Args[0].Value) ? 1 : 0;

            h.Method.reply(h);
        }

        void queryHistory(iServerMethodHandle h)
        {
            // Return codes: 1 means no history store, 3 means the query failed or threw, and 0
            // means success with counts and data filled in.
            if (DM.Dependencies.HistoryStore == null)
            {
                h.RetValue.Value.rc = 1;
                h.Method.reply(h);
                return;
            }

            string keyword = h.Args.Value.query;
            // Going through int first means a negative skip wraps around; for example, -1 becomes
            // 4294967295.
            uint skipStart = (uint)(int)h.Args.Value.skip;
            int takeCount = (int)h.Args.Value.take;

            try
            {
                // The reply is sent from the callback, so it can come after this method has
                // returned.
                DM.Dependencies.HistoryStore.query(keyword, skipStart, takeCount, (b, result) =>
                {
                    if (!b)
                    {
                        h.RetValue.Value.rc = 3;
                        h.Method.reply(h);
                        return;
                    }
                    h.RetValue.Value.all_cnt = result.AllRecordsCount;
                    h.RetValue.Value.filtered_cnt = result.FilteredCount;
                    h.RetValue.Value.skiped_cnt = result.SkipedCount;
                    // The encoder writes the records into the "data" variant and returns how many
                    // it wrote, which becomes taked_cnt.
                    int taked = HistoryEncoder.encode((h.RetValue.getItem("data") as VariantInstance).VariantValue, result.Records);
                    h.RetValue.Value.taked_cnt = taked;
                    h.RetValue.Value.rc = 0;
                    h.Method.reply(h);
                });
            }
            catch (Exception e)
            {
                Logger.write(null, eLogType.Error, e.ToString());
                h.RetValue.Value.rc = 3;
                h.Method.reply(h);
            }
        }

        void clearHistory(iServerMethodHandle h)
        {
            string psw = (string)h.Args.Value.psw;

            // Only an exact match with the fixed string clears the store. Otherwise the call
            // answers 2; 1 means the clear threw, and 0 means success or no store.
            if (psw != "<history-clear-password>")
            {
                h.RetValue.Value = 2;
                h.Method.reply(h);
                return;
            }

            try
            {
                // A missing history store is skipped and still answers 0.
                DM.Dependencies.HistoryStore?.clear();
            }
            catch (Exception e)
            {
                Logger.write(null, eLogType.Error, e.ToString());
                h.RetValue.Value = 1;
                h.Method.reply(h);
                return;
            }

            h.RetValue.Value = 0;
            h.Method.reply(h);
        }

        void resolveIdentity(iServerMethodHandle h)
        {
            try
            {
                // TraceStore is not null-checked here. If it is null, the call throws a
                // NullReferenceException and lands in the catch, which answers rc 1.
                DM.Dependencies.TraceStore.resolveIdentity((ushort)(int)h.Args.Value.key, (ok, key, id) => {

                    // The requested key is echoed in every reply so the caller can match answers
                    // to requests. rc 2 means the key did not resolve.
                    h.RetValue.Value.key = (int)h.Args.Value.key;

                    if (!ok)
                    {
                        h.RetValue.Value.rc = 2;
                    }
                    else
                    {
                        h.RetValue.Value.rc = 0;
                        h.RetValue.Value.id.vid = (int)id.vid;
                        h.RetValue.Value.id.cid = (int)id.cid;
                        h.RetValue.Value.id.sn = (int)id.sn;
                        h.RetValue.Value.id.infra_title = id.infra_title;
                    }
                
                    h.Method.reply(h);
                });
            }
            catch (Exception e)
            {
                Logger.write(null, eLogType.Error, e.ToString());
                h.RetValue.Value.rc = 1;
                h.RetValue.Value.key = (int)h.Args.Value.key;
                h.Method.reply(h);
            }
        }

        void queryTrace(iServerMethodHandle h)
        {
            if (DM.Dependencies.TraceStore == null)
            {
                h.RetValue.Value.rc = 1;
                h.Method.reply(h);
                return;
            }

            // rc 1 means there is no trace store or the call threw, and rc 3 means the store
            // reported failure.
            TraceQuery q = new TraceQuery(h.Args.Value.q);
            uint skip = (uint)(int)h.Args.Value.skip;

            try
            {
                DM.Dependencies.TraceStore.query(q, skip, (ok, all, filtered, skipped, msg) =>
                {
                    if (!ok)
                    {
                        h.RetValue.Value.rc = 3;
                    }
                    else
                    {
                        h.RetValue.Value.filtered = filtered;
                        h.RetValue.Value.skipped = skipped;
                        h.RetValue.Value.all = all;

                        (h.RetValue.getItem("data") as VariantInstance).VariantValue.write(msg, 0, msg.Length);

                        h.RetValue.Value.rc = 0;
                    }

                    h.Method.reply(h);
                });
            }
            catch (Exception e)
            {
                Logger.write(null, eLogType.Error, e.ToString());
                h.RetValue.Value.rc = 1;
                h.Method.reply(h);
            }
        }

        void clearTrace(iServerMethodHandle h)
        {
            string psw = (string)h.Args.Value.psw;

            // The codes here run the other way from clearHistory. A successful clear, or no store
            // at all, answers 1, while a wrong password or a thrown clear answers 0.
            if (psw != "<trace-clear-password>")
            {
                h.RetValue.Value = 0;
                h.Method.reply(h);
                return;
            }

            try
            {
                DM.Dependencies.TraceStore?.clear();
            }
            catch (Exception e)
            {
                Logger.write(null, eLogType.Error, e.ToString());
                h.RetValue.Value = 0;
                h.Method.reply(h);
                return;
            }

            h.RetValue.Value = 1;
            h.Method.reply(h);
        }
    }
}
