using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Tormeno.Net;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Xunit;

namespace TELSAVEL.Net.Services.Probe.Tests
{
    /// <summary>
    /// Compiles the shipped descriptions (uddb/, with the sample probe gateway ProbeGate, VID 1200)
    /// once and starts 030's NetManager over them with a ticker the tests step by hand; the UDP
    /// ports open on the port manager's next refresh.
    /// </summary>
    public class ProbeFixture : IDisposable
    {
        public const int cGateVid = 1200;
        public const int cBadVid = 1201;

        /// <summary>
        /// A probe device with two faulty probes (an unknown PROBE attribute, a sampler without
        /// Args) next to a good one.
        /// </summary>
        const string cBadDevice = @"device ProbeBad
{
    id = 1201
    vid = 1201
    cid = 0
    version = 1.0
    interface URB
    interface NODE
    interface PROBE
    typedef u8 level_t
    #override
    enum u8 Topics : PROBE.Topics
    {
        item Any
    }
    #override
    bitfield u32 ProbeTags : PROBE.ProbeTags
    {
        item spare[1]
    }
    #override
    bitfield u32 MessageTags : PROBE.MessageTags
    {
        item spare[1]
    }
    #override
    enum u16 ProbeID : PROBE.ProbeID
    {
        #PROBE.Sensor
        item Unknown
        #PROBE.SamplerProbe(cache_time: 10)
        item Empty
        #PROBE.SensorProbe
        #PROBE.Args(level: level_t)
        item Level
    }
}
";

        public ProbeFixture()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            bin = Path.Combine(Path.GetTempPath(), "probe-tests-" + Guid.NewGuid().ToString("N"));
            var src = Path.Combine(bin, "src");
            Directory.CreateDirectory(src);
            foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "uddb")))
                File.Copy(f, Path.Combine(src, Path.GetFileName(f)));
            File.WriteAllText(Path.Combine(src, "ProbeBad.dev"), cBadDevice, Encoding.GetEncoding(1251));
            var langs = new List<string> { "ru" };
            new Compiler().compile(src, bin, langs, new List<string>(), new List<string>());
            var db = new UDDB();
            db.load(bin, "ru");
            Ticker = new StepTicker();
            NetManager.Instance.init(db, Ticker);
            NetManager.Instance.PortManager.RefreshTime = 100;
            Library = NetManager.Instance.DeviceLibrary;
        }

        public Tormeno.Net.Desc.iDeviceLibrary Library { get; }

        public StepTicker Ticker { get; }

        public void Dispose()
        {
            try { Directory.Delete(bin, true); } catch { }
        }

        readonly string bin;
    }

    [CollectionDefinition("probe")]
    public class ProbeCollection : ICollectionFixture<ProbeFixture> { }

    /// <summary>
    /// Runs the five tick phases with a fixed step, so the tests do not depend on the clock.
    /// </summary>
    public class StepTicker : iTickDistributor
    {
        public int Multipler { get; set; } = 1;
        public event TickDelegate PrePreTickEvent;
        public event TickDelegate PreTickEvent;
        public event TickDelegate TickEvent;
        public event TickDelegate PostTickEvent;
        public event TickDelegate PostPostTickEvent;

        public int syncTick()
        {
            return step(20);
        }

        public int step(int dt)
        {
            PrePreTickEvent?.Invoke(dt);
            PreTickEvent?.Invoke(dt);
            TickEvent?.Invoke(dt);
            PostTickEvent?.Invoke(dt);
            PostPostTickEvent?.Invoke(dt);
            return dt;
        }

        /// <summary>
        /// Steps until the condition holds or ms of net time pass; returns the condition. Each step
        /// leaves the UDP sockets a moment to deliver.
        /// </summary>
        public bool run(Func<bool> done, int ms = 5000, int dt = 20)
        {
            for (int t = 0; t < ms; t += dt)
            {
                if (done()) return true;
                step(dt);
                System.Threading.Thread.Sleep(1);
            }
            return done();
        }
    }
}
