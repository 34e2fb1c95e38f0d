/*
 * Checks PortSettings in two ways. A UDP port builds its connection string from the local and
 * remote endpoints. Copying UrbNetSettings copies its ports too, so later edits to the source port
 * do not reach the copy.
 */
using Xunit;

namespace ElbeBex.UrbNet.Tests
{
    public class PortSettingsTests
    {
        [Fact]
        public void Udp_port_settings_give_the_connection_string_of_the_UDP_explorer()
        {
            var port = PortSettings.CreateUdbPort("127.0.0.1", 10000, "127.0.0.1", 10001);

            Assert.Equal(PortSettings.UdpPortTypeName, port.Type);
            Assert.Equal("local(127.0.0.1:10000)remote(127.0.0.1:10001)", port.ConnectionString);
            Assert.Null(port.Address);
            Assert.True(port.IsEnabled);
        }

        [Fact]
        public void Load_works_on_a_copy_of_the_settings_and_their_ports()
        {
            var usb = PortSettings.CreateUsbPort();
            var settings = new UrbNetSettings("uddb", 7, "ru", usb);

            var copy = new UrbNetSettings(settings);
            // This is changed after the copy is made; the copy's port still has a null Address,
            // which shows the port itself was copied.
            usb.Address = "3";

            Assert.Equal(("uddb", "ru", 7u), (copy.UddbPath, copy.Lang, copy.SerialNumber));
            Assert.Null(copy.Ports[0].Address);
            Assert.Equal(PortSettings.UsbPortTypeName, copy.Ports[0].Type);
        }
    }
}
