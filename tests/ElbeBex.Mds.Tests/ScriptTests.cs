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

    /// <summary>
    /// Runs the script; the telephone output carries <paramref name="tone"/> Hz at 8 V (16 V peak to
    /// peak) from the moment the script announces <paramref name="toneOn"/>, and is silent before.
    /// </summary>
    async Task<ScriptBase> Run(EConnectedBlocksEnum block, System.Func<IAscdComplexService, ScriptBase> create, string toneOn, double tone)
    {
      var phone = bench.Scope.Signals[0];
      phone.Amplitude = 0;
      phone.Frequency = tone;
      var service = await bench.Open(block);
      using (service)
      {
        var script = create(service);
        script.IsSelected = true;
        await script.RunScript(CancellationToken.None, (message, p) =>
        {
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
      Assert.Equal(new[] { "16.00", ScriptResult.Passed.GetDisplayName() }, ils.ScriptResultsKeyValue["TLFw_on"]);
      Assert.Equal(new[] { "1020.00", ScriptResult.Passed.GetDisplayName() }, ils.ScriptResultsKeyValue["TLFw_frq"]);

      // The VOR tone at 1500 Hz is out of the 1000..1040 Hz limits: the script fails on it alone.
      var vor = await Run(EConnectedBlocksEnum.Vor, a => new OperateVorTelephone(a, bench.Net.Lib, 1, null), "Ожидание 5 сек.", 1500);
      Assert.Equal(ScriptResult.Failed, vor.Result);
      Assert.Equal(new[] { "16.00", ScriptResult.Passed.GetDisplayName() }, vor.ScriptResultsKeyValue["TLFw_on"]);
      Assert.Equal(new[] { "1500.00", ScriptResult.Failed.GetDisplayName() }, vor.ScriptResultsKeyValue["TLFw_frq"]);
      Assert.Equal(new[] { ScriptResult.Failed.GetDisplayName() }, vor.ScriptResultsKeyValue["TLFw_r"]);
    }
  }
}
