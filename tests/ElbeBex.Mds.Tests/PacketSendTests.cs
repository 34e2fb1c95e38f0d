using System;
using System.Threading.Tasks;
using Net.Services.ASCD;
using Xunit;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace ElbeBex.Mds.Tests
{
  /// <summary>
  /// The expert panel's simple packet (PacketSendWidgetViewModel) sent to the ASCD stand-in.
  /// </summary>
  [Collection("bench")]
  public class PacketSendTests
  {
    readonly Bench bench;

    public PacketSendTests(Bench bench)
    {
      this.bench = bench;
    }

    [Fact]
    public async Task The_expert_panels_packet_reaches_the_ascd()
    {
      long[] sent = null;
      Action<string, Tuple> called = (name, args) =>
      {
        if (name == "SendCustomArincWords")
        {
          var word = new SSendCustomArincWords(args).Packet.Word;
          sent = new[] { word.Address, word.Data };
        }
      };
      var ascd = bench.Net.Own(bench.Net.Ascd);
      ascd.Called += called;
      try
      {
        using (var equipment = await bench.Open(EConnectedBlocksEnum.Ils))
        {
          // The packet as the expert panel's PacketViewModel makes it, sent over the driver the panel
          // is given (ascd.Driver) as PacketSendWidgetViewModel sends it. The widget and its packet
          // editor are WPF types (brushes, grid lengths), so they are not built here.
          var packet = new SArincWordCustomPacket(bench.Net.Service.DeviceLibrary);
          packet.Word.Address = 0x1B;
          packet.Word.Data = 0x1234;
          await equipment.Ascd.Driver.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(packet.GetInstance()));

          Assert.Equal(new long[] { 0x1B, 0x1234 }, sent);
        }
      }
      finally
      {
        ascd.Called -= called;
      }
    }
  }
}
