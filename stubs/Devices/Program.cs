// Stand-in for the devices on the network (beacons, generators, switch units, probe gateways ...):
// the console program. It takes NetConsole's commands (030's NetBuilder) with StandIn as the device
// factory, so bind_device puts up a stand-in device, plus set/raise/read (ScriptCommands).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using Tormeno.Net;
using Tormeno.Net.Gears.Cons;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Console = System.Console;

namespace Devices
{
    /// <summary>
    /// Devices [uddb_dir] [lang] (as NetConsole; default uddb, ru): loads the device descriptions
    /// (the compiled &lt;lang&gt;.uddb in the folder, else its .ifc/.dev sources), then runs the
    /// commands read from stdin while the net ticks. A device stays up when stdin ends (a script
    /// piped in); the program runs until stopped (Ctrl+C).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dir = args.Length > 0 ? args[0] : "uddb";
            string lang = args.Length > 1 ? args[1] : "ru";

            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var cons = new ConsoleStream();
            var uddb = load(dir, lang, cons);
            if (uddb == null)
            {
                Console.Error.WriteLine("Cannot load the device descriptions from " + dir);
                return 1;
            }
            NetManager.Instance.init(uddb, new ManualTicker());

            var builder = new NetBuilder(cons, StandIn.create);
            ScriptCommands.register(builder);
            cons.start();
            while (true)
            {
                NetManager.Instance.syncTick();
                builder.tick(0);
                Thread.Sleep(5);
            }
        }

        private static iUDDB load(string dir, string lang, ErrorStream errors)
        {
            if (File.Exists(UDDB.getImageName(dir, lang)))
            {
                var db = new UDDB(errors);
                db.load(dir, lang);
                return db;
            }
            Ouroboros.Instance.ErrorStream = errors;
            return Ouroboros.Instance.openDatabase(dir, lang) ? Ouroboros.Instance : null;
        }

        /// <summary>
        /// stdin/stdout for NetBuilder: a reader thread queues the input lines, so readLine never
        /// blocks the net's ticks (null when no line is waiting).
        /// </summary>
        private class ConsoleStream : iTextStream, ErrorStream
        {
            private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();

            public void start()
            {
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                        lines.Enqueue(line);
                }) { IsBackground = true }.Start();
            }

            public string readLine()
            {
                string line;
                return lines.TryDequeue(out line) ? line : null;
            }

            public void writeLine(string line)
            {
                Console.WriteLine(line);
            }

            public void error(string text)
            {
                Console.Error.WriteLine(text);
            }
        }
    }
}
