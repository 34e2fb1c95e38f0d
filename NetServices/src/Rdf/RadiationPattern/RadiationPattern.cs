using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElbeBex.Rdf.RdfV5;
using Tormeno.Net.Desc;

namespace Net.Services.Rdf.RadiationPattern
{
  /// <summary>
  /// One channel of the direction finder's configuration (pChannelConfigs.chanConf[Index]).
  /// </summary>
  public class RdfChannelConfig
  {
    public int Index { get; set; }

    /// <summary>
    /// One-based (the device's numChan is zero-based).
    /// </summary>
    public int ChannelNumber { get; set; }

    /// <summary>
    /// Hz.
    /// </summary>
    public int Frequency { get; set; }

    public int Bound { get; set; }
    public double CorrectionToTheNorth { get; set; }
  }

  /// <summary>
  /// The channels of the direction finder as pChannelConfigs holds them.
  /// </summary>
  public class RdfConfig
  {
    public RdfConfig()
    {
      Channels = new List<RdfChannelConfig>();
    }

    public int PelengatorNumber { get; set; }
    public List<RdfChannelConfig> Channels { get; private set; }
  }

  /// <summary>
  /// The pattern of the antenna array for one channel: rows of radii (the array factor, largest 1),
  /// each row one azimuth step of 360/rows degrees from 0, each value one elevation step from 90
  /// down to 0 degrees.
  /// </summary>
  public class RadiationPatternSpec
  {
    public const int AzimuthSteps = 72;
    public const int ElevationSteps = 19;

    public RadiationPatternSpec(IReadOnlyCollection<double[]> sphericalCoordinates)
    {
      SphericalCoordinates = sphericalCoordinates;
    }

    public IReadOnlyCollection<double[]> SphericalCoordinates { get; }

    /// <summary>
    /// The factor of a circular array of countAnt antennas at angles Gamma (degrees) on a circle of
    /// radius R, fed with complex weights W (re, im pairs):
    /// |sum_k W_k * exp(j*2*pi*(R/lambda)*cos(elevation)*cos(azimuth - gamma_k))|, scaled to a
    /// largest value of 1.
    /// </summary>
    public static RadiationPatternSpec FromDevice(SRadiationPatternSpec spec)
    {
      var count = (int)spec.CountAnt;
      var rows = new double[AzimuthSteps][];
      for (var i = 0; i < AzimuthSteps; i++)
      {
        var az = i * 2 * Math.PI / AzimuthSteps;
        rows[i] = new double[ElevationSteps];
        for (var j = 0; j < ElevationSteps; j++)
        {
          var el = (90.0 - j * 90.0 / (ElevationSteps - 1)) * Math.PI / 180;
          double re = 0, im = 0;
          for (var k = 0; k < count; k++)
          {
            var phase = 2 * Math.PI * spec.RdivLambda * Math.Cos(el) * Math.Cos(az - spec.Gamma[k] * Math.PI / 180);
            double wr = spec.W[2 * k], wi = spec.W[2 * k + 1];
            re += wr * Math.Cos(phase) - wi * Math.Sin(phase);
            im += wr * Math.Sin(phase) + wi * Math.Cos(phase);
          }
          rows[i][j] = Math.Sqrt(re * re + im * im);
        }
      }
      var max = rows.SelectMany(r => r).DefaultIfEmpty(0).Max();
      if (max > 0)
        foreach (var r in rows)
          for (var j = 0; j < r.Length; j++)
            r[j] /= max;
      return new RadiationPatternSpec(rows);
    }
  }

  /// <summary>
  /// The radiation pattern of the direction finder's antenna array, with the configuration and the
  /// bearings it is drawn with.
  /// </summary>
  public interface IRadiationPattern
  {
    Task<bool> IsSupportRadiationPattern();
    Task<RdfConfig> ReadConfig();
    Task<SPelengAdvV4> GetPollPelengList();

    /// <summary>
    /// The pattern of the channel at <paramref name="channelIndex"/> of the configuration.
    /// </summary>
    Task<RadiationPatternSpec> GetRadiationPatternSpec(int channelIndex);
  }

  public static class RadiationPatternHelper
  {
    public const string PatternMethod = "mRadiationPatternSpec";
    public const string PollMethod = "mPollPelengListV4";
    public const string ConfigProperty = "pChannelConfigs";

    /// <summary>
    /// The pattern driver of the RDF-734 at the path; it reports no support when the device's
    /// interface has no mRadiationPatternSpec.
    /// </summary>
    public static async Task<IRadiationPattern> GetRdf734RadiationPattern(IUrbHost host, string path)
    {
      return new Rdf734RadiationPattern(await RdfRemote.Open(host, path));
    }
  }

  internal class Rdf734RadiationPattern : IRadiationPattern
  {
    private readonly RdfRemote _remote;

    public Rdf734RadiationPattern(RdfRemote remote)
    {
      _remote = remote;
    }

    public Task<bool> IsSupportRadiationPattern()
    {
      return Task.FromResult(_remote != null && _remote.HasMethod(RadiationPatternHelper.PatternMethod));
    }

    public async Task<RdfConfig> ReadConfig()
    {
      var inst = await _remote.Read(RadiationPatternHelper.ConfigProperty);
      var config = new RdfConfig { PelengatorNumber = (int)inst.Value.pelengatorNumber };
      var channels = (ArrayInstance)inst.getItem("chanConf");
      for (var i = 0; i < channels.Length; i++)
      {
        var ch = channels.getItem(i);
        config.Channels.Add(new RdfChannelConfig
        {
          Index = i,
          ChannelNumber = (int)(((EnumInstance)ch.getItem("numChan")).EnumValue + 1),
          Frequency = (int)ch.Value.Frequency,
          Bound = (int)ch.Value.Bound,
          CorrectionToTheNorth = (double)ch.Value.CorrectionToTheNorth
        });
      }
      return config;
    }

    public async Task<SPelengAdvV4> GetPollPelengList()
    {
      var ret = await _remote.Call(RadiationPatternHelper.PollMethod);
      return new SPelengAdvV4(ret);
    }

    public async Task<RadiationPatternSpec> GetRadiationPatternSpec(int channelIndex)
    {
      var config = await ReadConfig();
      var channel = config.Channels.First(c => c.Index == channelIndex);
      var ret = await _remote.Call(RadiationPatternHelper.PatternMethod,
        args => new MRadiationPatternSpecArgs(args).ChannelNumber = channel.ChannelNumber - 1);
      return RadiationPatternSpec.FromDevice(new SRadiationPatternSpec(ret));
    }
  }
}
