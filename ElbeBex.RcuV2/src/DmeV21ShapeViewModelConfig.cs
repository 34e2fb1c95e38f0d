/*
 * Holds a named configuration with a single visibility flag. Validation does nothing, so any value
 * is accepted.
 */
using System;
using System.Reactive;
using Caliburn.Micro;
using CommonKit;
using CommonKit.Configuration;
using LiveCharts;
using LiveCharts.Wpf;
using Net.Services.Beacons;
using Net.Services.CDMEv21;
using Net.Services.Rcu;
using Net.Services.Trace;

namespace ElbeBex.RcuV2
{
  public class DmeV21ShapeViewModelConfig : ExtendedConfig
  {
    public DmeV21ShapeViewModelConfig()
      : base("DmeV21ShapeViewModelConfig")
    {
    }
    public Boolean IsVisible { get; set; }
    public override void InternalValidate()
    {
    }
  }
}
