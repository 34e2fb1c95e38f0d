using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tormeno.Net.Tests
{
    /// <summary>
    /// The NetConsole start: NetBuilder commands from stdin, results on stdout.
    /// </summary>
    [Collection("net")]
    public class NetConsoleTests
    {
        readonly NetFixture fx;

        public NetConsoleTests(NetFixture fx) { this.fx = fx; }

        [Fact]
        public void Session_selects_a_net_binds_a_device_and_a_udp_port_and_prints_the_map()
        {
            var psi = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "NetConsole.dll"));
            psi.ArgumentList.Add(fx.UddbImage);
            using var p = Process.Start(psi);
            p.StandardInput.WriteLine("net A");
            p.StandardInput.WriteLine("bind_device 1 Console 1");
            p.StandardInput.WriteLine("bind_udp_port 2 \"local(127.0.0.1:15201) remote(127.0.0.1:15202)\"");
            p.StandardInput.WriteLine("map");
            p.StandardInput.Close();
            var output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(20000));

            Assert.Equal(0, p.ExitCode);
            Assert.Contains("Net 'A' selected.", output);
            Assert.Contains("Device 'Console' binded to net 'A' by path 1", output);
            Assert.Contains("Hub VID:2", output);
            Assert.Contains("1 - 1 Console VID:13", output);
            Assert.Contains("2 - PortHolder UDP local(127.0.0.1:15201) remote(127.0.0.1:15202)", output);
        }
    }
}
