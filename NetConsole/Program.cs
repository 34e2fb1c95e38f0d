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

namespace NetConsole
{
    /// <summary>
    /// NetConsole: 030's NetBuilder command shell (net, bind_device, bind_udp_port, map, trace ...)
    /// reading commands from stdin and writing results to stdout, with the net ticked by a
    /// ManualTicker. Usage: NetConsole [uddb_dir] [lang]; uddb_dir holds the compiled
    /// &lt;lang&gt;.uddb image, or the .ifc/.dev sources, which are then compiled into a temporary
    /// folder first. The program ends when stdin closes.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Lines from a reader thread, handed to NetBuilder one per tick.
        /// </summary>
        class StdStream : iTextStream
        {
            readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            readonly TextWriter output;

            public StdStream(TextReader input, TextWriter output)
            {
                this.output = output;
                var t = new Thread(() =>
                {
                    string l;
                    while ((l = input.ReadLine()) != null) lines.Enqueue(l);
                    Closed = true;
                }) { IsBackground = true };
                t.Start();
            }

            public volatile bool Closed;

            public bool Pending { get { return !lines.IsEmpty; } }

            public string readLine()
            {
                string l;
                return lines.TryDequeue(out l) ? l : null;
            }

            public void writeLine(string line)
            {
                output.WriteLine(line);
                output.Flush();
            }
        }

        public static int Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            string dir = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "uddb");
            string lang = args.Length > 1 ? args[1] : "ru";

            var db = loadUddb(dir, lang);
            if (db == null)
            {
                Console.Error.WriteLine("No device database in " + dir);
                return 1;
            }

            var ticker = new ManualTicker();
            NetManager.Instance.init(db, ticker);

            var stream = new StdStream(Console.In, Console.Out);
            var builder = new NetBuilder(stream);
            while (!stream.Closed || stream.Pending)
            {
                NetManager.Instance.syncTick();
                builder.tick(0);
                Thread.Sleep(5);
            }
            return 0;
        }

        /// <summary>
        /// Loads dir/&lt;lang&gt;.uddb; without it, compiles the sources in dir first.
        /// </summary>
        static UDDB loadUddb(string dir, string lang)
        {
            string bin = dir;
            if (!File.Exists(UDDB.getImageName(dir, lang)))
            {
                bin = Path.Combine(Path.GetTempPath(), "netconsole-uddb-" + Environment.ProcessId);
                Directory.CreateDirectory(bin);
                var compiler = new Compiler(new ErrorLog());
                var langs = new System.Collections.Generic.List<string> { lang };
                if (!compiler.compile(dir, bin, langs, new System.Collections.Generic.List<string>(), new System.Collections.Generic.List<string>()))
                    return null;
            }
            var db = new UDDB();
            db.load(bin, lang);
            return db;
        }

        class ErrorLog : ErrorStream
        {
            public void error(string text) { Console.Error.WriteLine(text); }
        }
    }
}
