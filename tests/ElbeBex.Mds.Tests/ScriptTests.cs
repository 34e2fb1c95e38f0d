using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElbeBex.Mds.Drivers;
using Net.Services.ASCD;
using Xunit;

namespace ElbeBex.Mds.Tests
{
  /// <summary>
  /// Scripts run as the wizard runs them (ScriptBase.RunScript) against the ASCD and GSPN-1
  /// stand-ins and the simulated oscilloscope, whose channel 1 plays the receiver's telephone output.
  /// </summary>
  [Collection("bench")]
  public class ScriptTests
  {
    readonly Bench bench;

    public ScriptTests(Bench bench)
    {
      this.bench = bench;
    }

    readonly System.Collections.Generic.List<string> Messages = new System.Collections.Generic.List<string>();

    /// <summary>
    /// Runs the script; the telephone output carries <paramref name="tone"/> Hz at 8 V (16 V peak to
    /// peak) from the moment the script announces <paramref name="toneOn"/>, and is silent before.
    /// The unit's status word carries <paramref name="ssm"/>.
    /// </summary>
    async Task<ScriptBase> Run(EConnectedBlocksEnum block, System.Func<IAscdComplexService, ScriptBase> create, string toneOn, double tone, int ssm = 1)
    {
      var phone = bench.Scope.Signals[0];
      phone.Amplitude = 0;
      phone.Frequency = tone;
      // The unit under test is in its work mode: its status word on output channel 1 (173 of ILS,
      // 222 of VOR) comes in with SSM "no computed data" (1) unless told otherwise.
      var word = block == EConnectedBlocksEnum.Ils ? "Word173" : "Word222";
      var blockName = block == EConnectedBlocksEnum.Ils ? "Ils" : "Vor";
      await bench.Net.Factory.StartNew(() =>
      {
        Assert.True(bench.Net.Own(bench.Net.Ascd).set("ArincWordIntervalStatistics" + blockName, "{Channel1:{" + word + ":{Exist:1}}}"));
        Assert.True(bench.Net.Own(bench.Net.Ascd).set("ArincWords" + blockName, "{Channel1:{" + word + ":{Word:{Ssm:" + ssm + "}}}}"));
      });
      var service = await bench.Open(block);
      using (service)
      {
        var script = create(service);
        script.IsSelected = true;
        await script.RunScript(CancellationToken.None, (message, p) =>
        {
          Messages.Add(message);
          if (message == toneOn)
            phone.Amplitude = 8;
        });
        return script;
      }
    }

    [Fact]
    public async Task Ils_and_vor_telephone_scripts_measure_the_tone_and_fill_their_keys()
    {
      var ils = await Run(EConnectedBlocksEnum.Ils, a => new OperateIlsTelephone(a, bench.Net.Lib, 1, null), "Вкючена генерация кода СО", 1020);
      Assert.Equal(ScriptResult.Passed, ils.Result);
      // The unit's state was read from its status word, so no power cycle was needed.
      Assert.Contains("Состояние БРП: 'Работа'", Messages);
      Assert.Equal(new[] { "16.00", ScriptResult.Passed.GetDisplayName() }, ils.ScriptResultsKeyValue["TLFw_on"]);
      Assert.Equal(new[] { "1020.00", ScriptResult.Passed.GetDisplayName() }, ils.ScriptResultsKeyValue["TLFw_frq"]);

      // The VOR tone at 1500 Hz is out of the 1000..1040 Hz limits: the script fails on it alone.
      var vor = await Run(EConnectedBlocksEnum.Vor, a => new OperateVorTelephone(a, bench.Net.Lib, 1, null), "Ожидание 5 сек.", 1500);
      Assert.Equal(ScriptResult.Failed, vor.Result);
      Assert.Equal(2, Messages.Count(a => a == "Состояние БРП: 'Работа'"));
      Assert.Equal(new[] { "16.00", ScriptResult.Passed.GetDisplayName() }, vor.ScriptResultsKeyValue["TLFw_on"]);
      Assert.Equal(new[] { "1500.00", ScriptResult.Failed.GetDisplayName() }, vor.ScriptResultsKeyValue["TLFw_frq"]);
      Assert.Equal(new[] { ScriptResult.Failed.GetDisplayName() }, vor.ScriptResultsKeyValue["TLFw_r"]);
    }

    [Fact]
    public async Task The_loc_scaling_signal_is_not_measured_when_the_unit_cannot_be_brought_to_work_mode()
    {
      // The unit reports a failure (SSM 0) and stays so through the power cycle.
      var loc = await Run(EConnectedBlocksEnum.Ils, a => new OperateLocLFLocScalingSignal(a, bench.Net.Lib, 1, null), "", 0, ssm: 0);
      Assert.Equal(ScriptResult.Error, loc.Result);
      Assert.Equal(new[] { "n/a" }, loc.ScriptResultsKeyValue["LFnLw_mn"]);
    }
  }
}
