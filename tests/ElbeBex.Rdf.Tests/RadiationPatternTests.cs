using System;
using System.Linq;
using ElbeBex.Rdf.RdfV5;
using Net.Services.Rdf.RadiationPattern;
using Tormeno.Net.Desc;
using Xunit;

namespace ElbeBex.Rdf.Tests
{
  [Collection("rdf-uddb")]
  public class RadiationPatternTests
  {
    readonly RdfUddbFixture _uddb;

    public RadiationPatternTests(RdfUddbFixture uddb)
    {
      _uddb = uddb;
    }

    /// <summary>
    /// Four antennas on a circle, weighted to steer toward azimuth 0 at the horizon: the pattern is
    /// largest there and smaller behind; rows are azimuth steps, values elevation steps 90..0.
    /// </summary>
    [Fact]
    public void SteeredArrayPeaksTowardItsAzimuth()
    {
      var inst = _uddb.Library.getType("RDF734v4.sRadiationPatternSpec").instantiate();
      var gamma = new[] { 0.0, 90, 180, 270 };
      var w = (ArrayInstance)inst.getItem("W");
      var g = (ArrayInstance)inst.getItem("Gamma");
      w.Length = 8;
      g.Length = 4;
      for (var k = 0; k < 4; k++)
      {
        var phase = -2 * Math.PI * 0.25 * Math.Cos(-gamma[k] * Math.PI / 180);
        w.getItem(2 * k).Value = Math.Cos(phase);
        w.getItem(2 * k + 1).Value = Math.Sin(phase);
        g.getItem(k).Value = gamma[k];
      }
      inst.getItem("countAnt").Value = 4;
      inst.getItem("RdivLambda").Value = 0.25;

      var rows = RadiationPatternSpec.FromDevice(new SRadiationPatternSpec(inst)).SphericalCoordinates.ToArray();

      Assert.Equal(RadiationPatternSpec.AzimuthSteps, rows.Length);
      Assert.Equal(RadiationPatternSpec.ElevationSteps, rows[0].Length);
      Assert.Equal(1.0, rows[0].Last(), 3);
      Assert.True(rows[rows.Length / 2].Last() < 0.5);
    }
  }
}
