/*
 * Runs the DMS server through DmsLoop, a loopback host built on the shared "dms" fixture. Private
 * API calls go through loop.call with an argument setter, configuration records through
 * loop.configure, and TCP export telegrams through loop.connect and loop.read. The tests cover
 * status and control replies, history paging, control while configuration failed, the group-state
 * and RDF telegrams, and configuration persisted across a host restart. Each test disposes its
 * loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tormeno.Net.Desc;
using Tormeno.Net.Driver.RCU;
using Tormeno.Net.Service.DM;
using Xunit;

namespace TELSAVEL.DM.DMS.Tests
{
    [Collection("dms")]
    public class DmsServerTests
    {
        /// <summary>
        /// Shared by the "dms" collection, whose tests xUnit runs one at a time.
        /// </summary>
        private readonly DmsFixture fx;

        public DmsServerTests(DmsFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>
        /// Safe code for a control call: the constant XOR the product handle*cmd. Multiplication
        /// binds tighter than ^ and runs in int, so a large product wraps before it is widened to
        /// long. The cast back keeps the low 32 bits. Example: handle 2, cmd 3 gives the constant ^
        /// 6.
        /// </summary>
        private static int code(int handle, int cmd)
        {
            return (int)(1213679690L ^ handle * cmd);
        }

        [Fact]
        public void Private_api_answers_status_control_and_history_on_loopback()
        {
            using (var loop = new DmsLoop(fx))
            {
                var st = loop.call("getInternalStatus").RetValue;
                // Both sides are cast to int to compare the enum with the raw value in the reply.
                Assert.Equal((int)eRole.Active, (int)st.getItem("role").Value);
                Assert.Equal((int)eDMState.Work, (int)st.getItem("state").Value);

                // Group F is not configured: the right safe code reaches the model, a wrong one is refused first.
                int h = Handle.makeGroup(5).Value, cmd = (int)eCommand.On1;
                // A code one off is refused as Denied before the handle is looked up. The exact
                // code passes that check and fails on the unconfigured group as UnknownHandle.
                Assert.Equal((int)eControlResultCode.Denied, (int)loop.call("control", a => { a["h"].Value = h; a["cmd"].Value = cmd; a["safe_code"].Value = code(h, cmd) + 1; }).RetValue.Value);
                Assert.Equal((int)eControlResultCode.UnknownHandle, (int)loop.call("control", a => { a["h"].Value = h; a["cmd"].Value = cmd; a["safe_code"].Value = code(h, cmd); }).RetValue.Value);

                var t = new DateTime(2026, 1, 2, 3, 4, 5);
                loop.Host.HistoryStore.insert(new HistoryRecord(eTraceID.TroubleRise, Handle.makeObject(0, 1).Value, t) { Trouble = eTroubleIDExt.EnvAC1Fail });
                loop.Host.HistoryStore.insert(new HistoryRecord(eTraceID.GroupRatingChanged, Handle.makeGroup(0).Value, t.AddSeconds(5)) { Rating = DMRating.eDMRating.Alarm });
                // Of the two stored records, all_cnt counts both, while taked_cnt is the one
                // matching "GroupRating".
                var r = loop.call("queryHistory", a => { a["query"].Value = "{\"TextSearch\":\"GroupRating\"}"; a["skip"].Value = 0; a["take"].Value = 10; }).RetValue;
                Assert.Equal(0, (int)r.getItem("rc").Value);
                Assert.Equal(2, (int)r.getItem("all_cnt").Value);
                Assert.Equal(1, (int)r.getItem("taked_cnt").Value);
                var recs = new List<HistoryRecord>();
                // The data field holds the records encoded in a variant, which decoder unpacks
                // into recs.
                HistoryEncoder.decoder((r.getItem("data") as VariantInstance).VariantValue, recs, null);
                Assert.Equal(DMRating.eDMRating.Alarm, recs.Single().Rating);
            }
        }

        [Fact]
        public void Control_is_answered_while_the_configuration_failed_to_load()
        {
            using (var loop = new DmsLoop(fx))
            {
                // This object record is enough to leave the server in ConfigurationFailed.
                loop.configure(("objA1", v => { v.enabled = 1; v.path = "x"; }));
                Assert.Equal(eDMState.ConfigurationFailed, loop.Host.DM.State);

                int h = Handle.makeGroup(0).Value, cmd = (int)eCommand.On1;
                // Even then, a control call with a valid safe code is answered, with
                // UnknownHandle.
                Assert.Equal((int)eControlResultCode.UnknownHandle, (int)loop.call("control", a => { a["h"].Value = h; a["cmd"].Value = cmd; a["safe_code"].Value = code(h, cmd); }).RetValue.Value);
            }
        }

        [Fact]
        public void Group_state_change_reaches_the_ils_telegram_on_a_tcp_client()
        {
            using (var loop = new DmsLoop(fx))
            {
                // Simulated object at address 3, whose status is changed below to drive the
                // telegram.
                var obj = loop.addObject(3);
                loop.configure(
                    ("groupA", v => v.display_name = "A"),
                    ("objA1", v => { v.enabled = 1; v.path = "3"; }),
                    ("export1", v => { v.port.type = (int)ePortType.TcpServer; v.port.option = "127.0.0.1:" + loop.TcpPort; v.dir_a = 0; v.time = 200; }));
                // No client yet: the export reports its port offline from the start.
                Assert.Equal(Tormeno.Net.Service.Diag.eCauseState.Alarm, loop.Host.DM.DiagServer.Map.getCause("dcExport", "IPEx1").State);
                using (var client = loop.connect(loop.TcpPort))
                {
                    // The first telegram reports the group as norm; raising the object's rating to
                    // Alarm must produce one with state alarm.
                    Assert.True(loop.read(client, t => t == "GroupState:{group:\"A\",order:0,state:norm}"));
                    obj.Status.rating = ComplexStatus.eRating.Alarm;
                    Assert.True(loop.read(client, t => t == "GroupState:{group:\"A\",order:0,state:alarm}"));
                }
            }
        }

        [Fact]
        public void Navigation_polls_the_fountain_and_the_rdf_telegram_carries_its_bearing()
        {
            using (var loop = new DmsLoop(fx))
            {
                var obj = loop.addObject(3);
                obj.Fountain.ManualMode = true;
                loop.configure(
                    ("groupA", v => v.display_name = "A"),
                    ("objA1", v => { v.enabled = 1; v.path = "3"; }),
                    ("navcpx_1", v => { v.enabled = 1; v.title = "N1"; v.rdf_base = "A1"; }),
                    ("rdfip1", v => { v.source = (int)eNavSource.N1; v.end_point = "127.0.0.1:" + loop.TcpPort; }));
                using (var client = loop.connect(loop.TcpPort))
                {
                    // read runs the given action, which adds a bearing of 123.4 at 111000000, and
                    // the telegram must carry them as "123.4" and "111.00".
                    Assert.True(loop.read(client, t => t.StartsWith("RDF734Data{peleng:\"123.4\" freq:\"111.00\""),
                        () => obj.Fountain.addPeleng(123.4f, 111000000, 0, -40)));
                }
            }
        }

        [Fact]
        public void Configuration_is_written_to_the_cfg_store_and_read_back_after_a_restart()
        {
            using (var loop = new DmsLoop(fx))
            {
                // The cfg store is expected to be a file store whose file does not exist before
                // any change.
                var store = ((DmsServer.Stores.FileRepoStore)loop.Host.CfgStore).Path;
                Assert.False(File.Exists(store));
                loop.Host.DM.Conf.InfraTitle = "/dms.loopback";
                // Setting one field is enough for the store to be written; tickUntil advances the
                // host until the file appears.
                Assert.True(loop.tickUntil(() => File.Exists(store)));

                // After the restart the title comes back from the written store.
                loop.restartHost();
                Assert.Equal("/dms.loopback", loop.Host.DM.Conf.InfraTitle);
            }
        }
    }
}
