/*
 * Starts the DMS host from a settings file, either the one given as the first argument or the
 * default file beside the program. It echoes log messages other than traces to the console and
 * prints the device's status and load errors. It then runs the tick loop until Ctrl+C cancels it,
 * and the using blocks dispose the host.
 */
using System;
using System.IO;
using System.Threading;

namespace DmsServer
{
    /// <summary>
    /// The DMS server: DmsServer [settings file]. Without an argument it reads dms.settings.json
    /// beside the program. It prints the log to the console and runs until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var file = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, DmsSettings.cFileName);
            var settings = DmsSettings.load(file);

            using (var host = new DmsHost(settings))
            using (var stop = new CancellationTokenSource())
            {
                host.Log.onMessage += (type, sender, text) =>
                {
                    if (type != Tormeno.Net.eLogType.Trace)
                        Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {type,-5} {sender}: {text}");
                };
                Console.CancelKeyPress += (s, e) =>
                {
                    // Cancelling the keypress keeps the process alive, so run returns normally and
                    // the host is disposed.
                    e.Cancel = true;
                    stop.Cancel();
                };

                var errors = host.start();
                // host.DM is read only after start, which creates it.
                Console.WriteLine($"DMS SN {host.DM.Self.Card.SN} on net '{settings.NetName}', direction {settings.Direction}: {host.DM.State}, role {host.DM.Role}");
                foreach (var e in errors.Exceptions)
                    Console.WriteLine("  " + e.Message);
                foreach (var p in settings.Ports)
                    Console.WriteLine($"  port {p.Direction}: {p.Type} {p.Option}");

                host.run(stop.Token);
            }
            return 0;
        }
    }
}
