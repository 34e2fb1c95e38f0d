/*
 * Checks how MessageInterpreter decodes driver messages that come off the wire. Each test builds a
 * DriverMessage, saves it to a SerialStream and loads it back as an IncomingMessage, as a gateway
 * frame would arrive. It then checks the decoded title, display text, data source, topics, tags,
 * time and logged exceptions. The constructor builds a fresh model Library over the fixture's
 * description library and takes the ProbeGate device from it by its VID. The tests use that
 * device's probes to build argument values and tag fields.
 */
using System;
using System.Linq;
using TELSAVEL.Net.Services.Probe.Driver;
using TELSAVEL.Net.Services.Probe.Model;
using Tormeno.Net;
using Tormeno.Net.Libs;
using Xunit;
using DriverMessage = TELSAVEL.Net.Services.Probe.Driver.Message;

namespace TELSAVEL.Net.Services.Probe.Tests
{
    [Collection("probe")]
    public class MessageInterpreterTests
    {
        readonly Library lib;
        readonly Device dev;

        public MessageInterpreterTests(ProbeFixture f)
        {
            lib = new Library(f.Library);
            dev = lib.getDevice(ProbeFixture.cGateVid);
        }

        /// <summary>
        /// Any head bytes go into the stream before the serialized arguments. The event test uses
        /// this to put one zero byte ahead of PowerLost's arguments, and a null args yields just
        /// the head bytes.
        /// </summary>
        static byte[] bytes(Tormeno.Net.Desc.Tuple args, params byte[] head)
        {
            var st = new SerialStream(256);
            foreach (var b in head) st.push(b);
            if (args != null) args.save(st);
            var ret = new byte[st.Length];
            st.read(ret, 0, ret.Length);
            return ret;
        }

        /// <summary>
        /// Sends the message through its wire form (Message.save / IncomingMessage.load), as a
        /// frame from the gateway would bring it.
        /// </summary>
        static IncomingMessage wire(int pid, byte[] data, uint ptag = 0, uint mtag = 0, uint topics = 0, ulong time = 0)
        {
            var m = new DriverMessage();
            // The sender VID is always the gateway's, so the interpreter resolves the probe id
            // against ProbeGate unless a test builds its own message.
            m.init((ushort)ProbeFixture.cGateVid, 42, time, (ushort)pid, ptag, mtag, topics, data);
            var st = new SerialStream(512);
            m.save(st);
            var inc = new IncomingMessage(ProbeFixture.cGateVid, new NetPath(), 7);
            Assert.True(inc.load(st));
            return inc;
        }

        [Fact]
        public void Decodes_a_sensor_message_with_its_text_tags_topics_and_time()
        {
            var args = dev.getProbe("Temperature").Args.instantiate();
            args["value"].Value = -15;
            var severity = dev.ProbeTag.getItem("severity");
            var alarm = dev.MessageTag.getItem("alarm");

            // ptag sets 1 in the low bits and 2 in the severity field, and topics 0x3 sets bits 0
            // and 1. Time 86400000 ms is one day, and the asserts below read it as 2000-01-02, so
            // absolute time counts from 2000-01-01.
            var msg = new MessageInterpreter(lib).interpret(wire(1, bytes(args), ptag: 1u | (2u << severity.BitOffset),
                mtag: 1u << alarm.BitOffset, topics: 0x3, time: 86400000));

            Assert.True(msg.ExceptionLog.Empty);
            Assert.Equal("Temperature", msg.Title);
            Assert.Equal("Temperature -15", msg.DisplayText);
            // The DSID puts the VID above bit 32 and the probe id 1 at bit 16.
            Assert.Equal(((long)ProbeFixture.cGateVid << 32) | (1L << 16), msg.DataSource.DSID);
            Assert.Equal(new[] { "Power", "Thermal" }, msg.Topics.Select(t => t.Name));
            Assert.Equal(2, msg.ProbeTags.Single(kv => kv.Key == severity).Value);
            Assert.Equal(1, msg.MessageTags.Single(kv => kv.Key.Name == "alarm").Value);
            Assert.True(msg.Time.AbsoluteTime);
            Assert.Equal(new DateTime(2000, 1, 2), msg.Time.Time);
        }

        [Fact]
        public void Decodes_event_state_and_proxy_messages()
        {
            var it = new MessageInterpreter(lib);
            var power = (EventProbe)dev.getProbe("Power");
            var ev_args = power.getMessage("PowerLost").Args.instantiate();
            ev_args["voltage"].Value = 11800;

            // With cRelativeTimeTag in the probe tags, the 10000 is kept as relative time rather
            // than an absolute date.
            var ev = it.interpret(wire(3, bytes(ev_args, 0), ptag: DriverMessage.cRelativeTimeTag, time: 10000));
            Assert.Equal("Power.PowerLost", ev.DataSource.Name);
            Assert.Equal("Power lost at 11800 mV", ev.DisplayText);
            Assert.False(ev.DataSource.IsProbeEqual);
            Assert.False(ev.Time.AbsoluteTime);

            // The State probe (id 4) reads its first byte as new_state (1, Work) and its second as
            // prev_state (0, Idle).
            var st = it.interpret(wire(4, new byte[] { 1, 0 }));
            Assert.Equal("Work", ((Tormeno.Net.Desc.EnumInstance)st.Data["new_state"]).EnumItem.Name);
            Assert.Equal("Idle", ((Tormeno.Net.Desc.EnumInstance)st.Data["prev_state"]).EnumItem.Name);

            // The inner State message carries topics 0x4 (bit 2, Modes) and becomes the raw data
            // of a Relay message (id 5). The interpreter must decode it as a nested
            // PayloadMessage.
            var inner = new DriverMessage();
            inner.init((ushort)ProbeFixture.cGateVid, 42, 0, 4, 0, 0, 0x4, new byte[] { 2, 1 });
            var s = new SerialStream(256);
            inner.save(s);
            var payload = new byte[s.Length];
            s.read(payload, 0, payload.Length);
            var proxy = (Message)it.interpret(wire(5, payload));
            Assert.True(proxy.ExceptionLog.Empty);
            Assert.Equal("State", proxy.PayloadMessage.Probe.Name);
            Assert.Equal("Modes", proxy.PayloadMessage.Topics.Single().Name);
        }

        [Fact]
        public void Unknown_probe_and_device_are_logged_on_the_message()
        {
            var it = new MessageInterpreter(lib);

            // Probe id 99 is not defined on the gateway, so the logged exception keeps the device
            // but has no probe.
            var e1 = Assert.IsType<InterpretationException>(it.interpret(wire(99, new byte[0])).ExceptionLog.Exceptions.Single());
            Assert.Same(dev, e1.Device);
            Assert.Null(e1.Probe);

            // VID 7 is not a device of the model library, so the logged exception has no device
            // either.
            var m = new DriverMessage();
            m.init(7, 1, 0, 1, 0, 0, 0, new byte[0]);
            var st = new SerialStream(64);
            m.save(st);
            var inc = new IncomingMessage(7, new NetPath(), 1);
            inc.load(st);
            var e2 = Assert.IsType<InterpretationException>(it.interpret(inc).ExceptionLog.Exceptions.Single());
            Assert.Null(e2.Device);
        }
    }
}
