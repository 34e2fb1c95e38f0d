/*
 * Runs the NetConsole program as a child `dotnet` process on the image the shared fixture
 * compiled, feeds it commands on stdin and checks the text it prints. The first test reads all of
 * stdout synchronously after closing stdin. The second runs two consoles at once and collects
 * their output asynchronously into locked buffers. The third drives the command interpreter
 * in-process without starting a console.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Tormeno.Net.Tests
{
    /// <summary>
    /// The NetConsole start: NetBuilder commands from stdin, results on stdout.
    /// </summary>
    [Collection("net")]
    public class NetConsoleTests
    {
        /// <summary>
        /// Injected by xUnit through the "net" collection, so every test uses the one fixture and
        /// its compiled image path.
        /// </summary>
        readonly NetFixture fx;

        public NetConsoleTests(NetFixture fx) { this.fx = fx; }

        [Fact]
        public void Session_selects_a_net_binds_a_device_and_a_udp_port_and_prints_the_map()
        {
            using var p = start();
            p.StandardInput.WriteLine("net A");
            p.StandardInput.WriteLine("bind_device 1 Console 0");
            p.StandardInput.WriteLine("bind_udp_port 2 \"local(127.0.0.1:15211) remote(127.0.0.1:15212)\"");
            p.StandardInput.WriteLine("map");
            // Closing stdin ends the session, so ReadToEnd can return; reading before the timed
            // wait keeps the child from blocking on a full stdout pipe.
            p.StandardInput.Close();
            var output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(20000));

            Assert.Equal(0, p.ExitCode);
            Assert.Contains("Net 'A' selected.", output);
            Assert.Contains("Device 'Console' binded to net 'A' by path 1", output);
            Assert.Contains("Hub VID:2", output);
            Assert.Contains("1 - 0 Console VID:13", output);
            Assert.Contains("2 - PortHolder UDP local(127.0.0.1:15211) remote(127.0.0.1:15212)", output);
        }

        [Fact]
        public void Two_consoles_linked_over_udp_see_each_others_device_in_the_map()
        {
            var outA = new StringBuilder();
            var outB = new StringBuilder();
            using var a = start(outA);
            using var b = start(outB);
            // The two consoles' ports are crossed: A listens on 16550 and sends to 16551, and B
            // does the reverse, so the two nets reach each other.
            foreach (var (p, net, dev, local, remote) in new[] { (a, "A", "Console 0", 16550, 16551), (b, "B", "TestDevice 1", 16551, 16550) })
            {
                p.StandardInput.WriteLine("net " + net);
                p.StandardInput.WriteLine("bind_device 1 " + dev);
                p.StandardInput.WriteLine($"bind_udp_port 2 \"local(127.0.0.1:{local}) remote(127.0.0.1:{remote})\"");
            }
            // The ports open about a second after start; map is repeated until both maps are full.
            bool seen() { lock (outA) lock (outB) return outA.ToString().Contains("  TestDevice VID:900 - @[21]") && outB.ToString().Contains("  Console VID:13 - @[21]"); }
            // Sends map to both consoles once a second and stops as soon as seen() is true or 30
            // seconds pass.
            for (var end = DateTime.Now.AddSeconds(30); !seen() && DateTime.Now < end; Thread.Sleep(1000))
            {
                a.StandardInput.WriteLine("map");
                b.StandardInput.WriteLine("map");
            }
            a.StandardInput.Close();
            b.StandardInput.Close();
            Assert.True(a.WaitForExit(20000) && b.WaitForExit(20000));
            // Without a timeout the wait also lets the output readers finish appending.
            a.WaitForExit();
            b.WaitForExit();

            // On failure the message carries both consoles' full output.
            Assert.True(seen(), "A:\n" + outA + "\nB:\n" + outB);
            Assert.Contains("Map:A", outA.ToString());
        }

        [Fact]
        public void A_command_without_arguments_takes_empty_parentheses()
        {
            var shell = new Tormeno.Net.Gears.Cons.Interpreter();
            shell.registerCommand(new Tormeno.Net.Gears.Cons.Command("map") { Executor = (c, a, r, cc) => true });
            // The executor ignores its arguments and returns true, so the result depends only on
            // how "map()" is parsed.
            Assert.Equal(Tormeno.Net.Gears.Cons.eInterpreterResultCode.Ok, shell.execute("map()", null));
        }

        /// <summary>
        /// Starts NetConsole on the test image; with output given, stdout is collected there as it comes.
        /// </summary>
        Process start(StringBuilder output = null)
        {
            // Redirecting the standard streams requires UseShellExecute to be false.
            var psi = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "NetConsole.dll"));
            psi.ArgumentList.Add(fx.UddbImage);
            var p = Process.Start(psi);
            if (output != null)
            {
                // The handler runs on another thread, so it appends under the same lock that
                // seen() reads under; the final event's null Data adds an empty line.
                p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                p.BeginOutputReadLine();
            }
            return p;
        }
    }
}
