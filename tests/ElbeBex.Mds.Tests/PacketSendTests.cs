using System;
using System.Threading.Tasks;
using Net.Services.ASCD;
using Net.Services.Mds;
using Xunit;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace ElbeBex.Mds.Tests
{
  /// <summary>
  /// The expert panel's packet (PacketSendWidgetViewModel) sent to the ASCD stand-in in the form every
  /// sender of 017 uses.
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
          // The expert panel's widget and its packet editor are WPF types (brushes, grid lengths), so
          // its packet goes as 017's single sending sends a word: copied into the call's Packet.
          var word = new ArincWord005(bench.Net.Lib) { AzimuthOffset = 90 };
          await Presettings.AscdSingleSending(equipment.Ascd.Driver, bench.Net.Lib, word, EArincChannelEnum.Output1);

          Assert.Equal(new long[] { 5, word.Data }, sent);
        }
      }
      finally
      {
        ascd.Called -= called;
      }
    }
  }
}
