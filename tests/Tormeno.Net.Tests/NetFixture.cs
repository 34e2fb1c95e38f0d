using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Tormeno.Net;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tormeno.Net.Tests
{
    /// <summary>
    /// One NetManager per process: the descriptions in uddb/ are compiled and loaded once, the
    /// manager runs on a ManualTicker that the tests tick.
    /// </summary>
    public class NetFixture
    {
        public string UddbImage { get; }

        public NetFixture()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            UddbImage = Path.Combine(Path.GetTempPath(), "tormeno-net-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(UddbImage);
            var ok = new Compiler().compile(Path.Combine(AppContext.BaseDirectory, "uddb"), UddbImage,
                new List<string> { "ru" }, new List<string>(), new List<string>());
            Assert.True(ok);
            var db = new UDDB.UDDB();
            db.load(UddbImage, "ru");
            NetManager.Instance.init(db, new ManualTicker());
            // Ports are opened (holders charged) on the explorers' refresh: every 100 ms here.
            NetManager.Instance.PortManager.RefreshTime = 100;
            foreach (var e in NetManager.Instance.PortManager.AllExplorers)
                ((Ports.PortExplorer)e).RefreshTime = 100;
        }

        /// <summary>
        /// Ticks the nets until done() or the time is out.
        /// </summary>
        public static bool run(Func<bool> done, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                NetManager.Instance.syncTick();
                if (done()) return true;
                Thread.Sleep(2);
            }
            return done();
        }
    }

    [CollectionDefinition("net")]
    public class NetCollection : ICollectionFixture<NetFixture> { }
}
