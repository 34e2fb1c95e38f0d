using System;
using Tormeno.Net.Desc;
using Xunit;

namespace ElbeBex.Rdf.Tests
{
  [Collection("rdf-uddb")]
  public class TelemetryTests
  {
    readonly RdfUddbFixture _uddb;

    public TelemetryTests(RdfUddbFixture uddb)
    {
      _uddb = uddb;
    }

    /// <summary>
    /// The telemetry reply of RDF734v4 fills the tab's model: readings, work time, alarms and the
    /// self-test flag.
    /// </summary>
    [Fact]
    public void TelemetryReplyFillsTheModel()
    {
      var inst = _uddb.Library.getType("RDF734v4.sTelemetry").instantiate();
      inst.getItem("measurements").getItem("Temperature").Value = 41.5;
      var time = inst.getItem("time");
      time.getItem("CountOfDay").Value = 2;
      time.getItem("CountOfHour").Value = 3;
      ((EnumInstance)inst.getItem("localAlarmState").getItem("Battery")).EnumName = "easAlarm";
      ((EnumInstance)inst.getItem("selfControlState")).EnumName = "running";

      var telemetry = new RdfTelemetry();
      telemetry.DeserializeFrom(inst);

      Assert.Equal(41.5, telemetry.Measurement.Temperature, 2);
      Assert.Equal(new TimeSpan(2, 3, 0, 0), telemetry.WorkTime);
      Assert.Equal(RdfAlarmStateEnum.Error, telemetry.AlarmState.Battery);
      Assert.True(telemetry.IsSelfControlEnabled);
    }

    /// <summary>
    /// An antenna fault in the V4 self-test reply marks the antennas and the whole result as faulty.
    /// </summary>
    [Fact]
    public void SelfTestReplyReportsAnAntennaFault()
    {
      var inst = _uddb.Library.getType("RDF734v4.sStateChanAndAntV4").instantiate();
      ((EnumInstance)inst.getItem("antennCount")).EnumName = "ecp9ant";
      ((EnumInstance)inst.getItem("antenna7")).EnumName = "easWarning";

      var data = new RdfSelfControlDataV4();
      data.DeserializeFrom(inst);

      Assert.Equal(AntennTypeEnum.Ecp9ant, data.AntennType);
      Assert.True(data.HasAntenError);
      Assert.True(data.HasErrors);
      Assert.Equal("Норма", data.SolutionString);
    }
  }
}
