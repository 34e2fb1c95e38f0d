// Test-side probe gateway: answers the PROBE interface (uddb/Probe.ifc) of a local ProbeGate
// device through 030's server interface, with the handle and password rules of a gateway, so the
// tests can drive the client through its result codes. Not part of the product.
using System.Collections.Generic;
using System.Linq;
using TELSAVEL.Net.Services.Probe.Driver;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;
using Xunit;
using DriverMessage = TELSAVEL.Net.Services.Probe.Driver.Message;

namespace TELSAVEL.Net.Services.Probe.Tests
{
    public class ProbeGateServer
    {
        public class Prof
        {
            public string name;
            public int handle;
            public uint pass;
            public bool started;
            public iNetAddress subscriber;
        }

        public ProbeGateServer(iLocalDevice dev, int vid)
        {
            var ifc = dev.getServerInterface(WellKnownInterface.Probe.getInterfaceID());
            notice = ifc.Events.getItem("notice").createRequest(SystemUser.Instance, null, vid);
            frame = ifc.Events.getItem("frame").createRequest(SystemUser.Instance, null, vid);

            ifc.Methods.getItem("getCaps").Call = h =>
            {
                if (!Answer) return;
                h.RetValue["vid"].Value = vid;
                h.RetValue["version"].Value = 1;
                h.RetValue["profiles_limit"].Value = 4;
                h.RetValue["profiles_count"].Value = Profiles.Count;
                h.Method.reply(h);
            };
            ifc.Methods.getItem("openProfile").Call = h =>
            {
                if (!Answer) return;
                string name = ((Tormeno.Net.Desc.StringInstance)h.Args["name"]).StringValue;
                var p = Profiles.FirstOrDefault(x => x.name == name);
                var rc = eProfileResultCode.Ok;
                if (p == null && L(h.Args["create"]) != 0)
                    Profiles.Add(p = new Prof { name = name, handle = ++last_handle, pass = (uint)L(h.Args["pass"]) });
                if (p == null) rc = eProfileResultCode.UnknownProfile;
                else if (p.pass != (uint)L(h.Args["pass"])) rc = eProfileResultCode.WrongPassword;
                else p.subscriber = h.Session.Sender.clone();
                h.RetValue["rc"].Value = (int)rc;
                h.RetValue["handle"].Value = rc == eProfileResultCode.Ok ? p.handle : 0;
                h.RetValue["flags"].Value = rc == eProfileResultCode.Ok && p.started ? ProfileFlags.cReady : 0;
                h.Method.reply(h);
            };
            ifc.Methods.getItem("start1Profile").Call = h =>
            {
                if (!Answer) return;
                var p = find(h);
                var rc = check(p, h);
                if (rc == eProfileResultCode.Ok && p.started) rc = eProfileResultCode.AlreadyRunning;
                if (rc == eProfileResultCode.Ok) p.started = true;
                h.RetValue.Value = (int)rc;
                h.Method.reply(h);
            };
            ifc.Methods.getItem("control").Call = h =>
            {
                if (!Answer) return;
                var p = find(h);
                var rc = check(p, h);
                if (rc == eProfileResultCode.Ok)
                {
                    var action = (eProfileAction)(int)L(h.Args["action"]);
                    Actions.Add(action);
                    if (action == eProfileAction.paPing) say(p, eProfileNotice.Pong, 0);
                    if (action == eProfileAction.paKill) Profiles.Remove(p);
                }
                h.RetValue.Value = (int)rc;
                h.Method.reply(h);
            };
            ifc.Methods.getItem("getProfileStatus").Call = h =>
            {
                if (!Answer) return;
                var p = find(h);
                h.RetValue["rc"].Value = (int)(p == null ? eProfileResultCode.UnknownProfile : eProfileResultCode.Ok);
                h.Method.reply(h);
            };
        }

        /// <summary>
        /// False: requests go unanswered, as if the link to the gateway were down.
        /// </summary>
        public bool Answer { get; set; } = true;

        public List<Prof> Profiles { get; } = new List<Prof>();

        public List<eProfileAction> Actions { get; } = new List<eProfileAction>();

        /// <summary>
        /// Sends one frame of messages to the subscriber of the named profile.
        /// </summary>
        public void send(string name, int fid, params DriverMessage[] msgs)
        {
            var p = Profiles.Single(x => x.name == name);
            var st = new Tormeno.Net.Libs.SerialStream(1024);
            foreach (var m in msgs) m.save(st);
            var data = new byte[st.Length];
            st.read(data, 0, data.Length);
            frame.Address = p.subscriber;
            frame.Args["h"].Value = p.handle;
            frame.Args["fid"].Value = fid;
            ((Tormeno.Net.Desc.VariantInstance)frame.Args["data"]).copyFrom(data, 0, data.Length);
            frame.send();
        }

        void say(Prof p, eProfileNotice note, int arg)
        {
            notice.Address = p.subscriber;
            notice.Args["h"].Value = p.handle;
            notice.Args["note"].Value = (int)note;
            notice.Args["arg"].Value = arg;
            notice.send();
        }

        Prof find(iServerMethodHandle h)
        {
            int handle = (int)L(h.Args["h"]);
            return Profiles.FirstOrDefault(x => x.handle == handle);
        }

        static long L(Instance i)
        {
            long v;
            Assert.True(i.tryCastToLong(out v));
            return v;
        }

        static eProfileResultCode check(Prof p, iServerMethodHandle h)
        {
            if (p == null) return eProfileResultCode.UnknownProfile;
            if (p.pass != (uint)L(h.Args["pass"])) return eProfileResultCode.WrongPassword;
            return eProfileResultCode.Ok;
        }

        readonly iEventRequest notice;
        readonly iEventRequest frame;
        int last_handle;
    }
}
