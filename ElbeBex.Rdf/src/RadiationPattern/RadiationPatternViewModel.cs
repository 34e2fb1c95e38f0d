/*
 * Keeps a screen's channel list, the selected channel and a radiation-pattern chart in step with a
 * pattern service. The constructor builds three samplers that call the service for the
 * configuration, the bearing list and the selected channel's pattern. All three share one
 * cancellation token, and each stream is filtered on IsActive before reaching its handler.
 * Configuration samples reconcile Channels by Index, bearing samples set each channel's IsBearing
 * and BackDirection by ChannelNumber, and pattern samples go to ChartViewer on the UI thread. Init
 * seeds the list from one configuration read, and Dispose stops the samplers and cancels the
 * token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services.Rdf.RadiationPattern;
using ElbeBex.Rdf.RdfV5;
using JetBrains.Annotations;

namespace ElbeBex.Rdf.RadiationPattern
{
  // The pattern driver's configuration, not ElbeBex.Rdf.RdfConfig of the parent namespace.
  using RdfConfig = Net.Services.Rdf.RadiationPattern.RdfConfig;

  public class RadiationPatternViewModel : Screen, IDisposable
  {
    private readonly IRadiationPattern _pattern;
    private ChannelInfoViewModel           _currentChannel;
    /// <summary>
    /// One token source is shared by all three samplers and their subscriptions, so cancelling it
    /// in Dispose ends them together.
    /// </summary>
    private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
    private readonly CallbackSampler<RadiationPatternSpec> _patternSampler;
    private readonly CallbackSampler<RdfConfig>            _configSampler;
    private readonly CallbackSampler<SPelengAdvV4>         _pelengSampler; 
    private IObservableCollection<ChannelInfoViewModel> _channels = new BindableCollection<ChannelInfoViewModel>();
    private ChartViewerViewModel _chartViewer;
    private bool _isVisible;
    private bool _isNegativeValues;

    public RadiationPatternViewModel([NotNull] IRadiationPattern radiationPattern)
    {
      _pattern = radiationPattern;
      _configSampler = new CallbackSampler<RdfConfig>(
          TimeSpan.FromMilliseconds(100),
          TimeSpan.FromSeconds(5),
          ReadConfig,
          _cancel.Token
        );
      // Samples that arrive while the screen is inactive are dropped here; ReadConfig also returns
      // null then, and UpdateRdfConfig ignores null.
      _configSampler.Where(sample => IsActive)
        .Subscribe(
          UpdateRdfConfig,
          () => { },
          _cancel.Token
        );
      _pelengSampler = new CallbackSampler<SPelengAdvV4>(
          TimeSpan.FromMilliseconds(300),
          TimeSpan.FromSeconds(1),
          ReadPollPelengList,
          _cancel.Token
        );
      _pelengSampler.Where(sample => IsActive)
        .Subscribe(
          UpdatePollPelengList,
          () => { },
          _cancel.Token
        );
      _patternSampler = new CallbackSampler<RadiationPatternSpec>(TimeSpan.FromMilliseconds(500), TimeSpan.FromSeconds(1), ReadRadiationPatternSpec, _cancel.Token);
      // The sample is passed on as it is, so a null pattern from ReadRadiationPatternSpec still
      // reaches UpdateModel; the back direction is read when the call runs on the UI thread.
      _patternSampler.Where(sample=>IsActive).Subscribe(
        (_) => { Execute.OnUIThread(() => { ChartViewer.UpdateModel(_, CurrentChannel?.BackDirection); }); }
        , () => { }
        , _cancel.Token);

      DisplayName = "Диаграмма";
      // The chart viewer has to exist before IsNegativeValues is set, because the setter copies
      // the value into it; the field starts false, so setting true passes the equality check and
      // reaches the viewer.
      _chartViewer = new ChartViewerViewModel();
      IsNegativeValues = true; 
      IsVisible = true; 
    }

    public bool IsVisible
    {
      get
      {
        return _isVisible;
      }
      set
      {
        if (value == _isVisible) return;
        _isVisible = value;
        NotifyOfPropertyChange(() => IsVisible);
      }
    }

    public bool IsNegativeValues
    {
      get
      {
        return _isNegativeValues;
      }
      set
      {
        if (value == _isNegativeValues) return;
        _isNegativeValues = value;
        if(_chartViewer != null)
          _chartViewer.IsNegativeValues = value;
        NotifyOfPropertyChange(() => IsNegativeValues);
      }
    }

    /// <summary>
    /// Reads the configuration once, appends one view model per channel in order, and selects the
    /// first channel, or none when the list is empty; it returns itself so the call can be chained.
    /// </summary>
    public async Task<RadiationPatternViewModel> Init()
    {
      var chCfg = await _pattern.ReadConfig();

          foreach (var cfg in chCfg.Channels)
            Channels.Add(new ChannelInfoViewModel(cfg));
          CurrentChannel = Channels.Any() ? Channels[0] : null;
      return this;
    }

    public IObservableCollection<ChannelInfoViewModel> Channels
    {
      get { return _channels; }
      set
      {
        if (Equals(value, _channels)) return;
        _channels = value;
        NotifyOfPropertyChange(() => Channels);
      }
    }

    public ChartViewerViewModel ChartViewer
    {
      get
      {
        return _chartViewer;
      }
      set
      {
        if (Equals(value, _chartViewer)) return;
        _chartViewer = value;
        NotifyOfPropertyChange(() => ChartViewer);
      }
    }

    public ChannelInfoViewModel CurrentChannel
    {
      get { return _currentChannel; }
      set
      {
        if (Equals(value, _currentChannel)) return;
        _currentChannel = value;
        NotifyOfPropertyChange(() => CurrentChannel);
      }
    }

    private async Task<RadiationPatternSpec> ReadRadiationPatternSpec()
    {
      // No request is made unless the screen is active and the selected channel currently has a
      // bearing, so channels without one produce null samples.
      return IsActive && CurrentChannel != null && CurrentChannel.IsBearing ? await _pattern.GetRadiationPatternSpec(CurrentChannel.Index) : null;
    }
    private async Task<RdfConfig> ReadConfig()
    {
      return IsActive ? await _pattern.ReadConfig() : null;
    }

    private async Task<SPelengAdvV4> ReadPollPelengList()
    {
      return IsActive ? await _pattern.GetPollPelengList() : null;
    }
    
    /// <summary>
    /// Reconciles Channels with a new configuration by Index and edits the existing collection
    /// instead of replacing it.
    /// </summary>
    private void UpdateRdfConfig(Sample<RdfConfig> cfg) 
    {
      if (cfg.IsError || cfg.Value == null) return;

      var newChanCfg = cfg.Value.Channels;

      // Example: local indices {1,2,3} and new {2,3,4} give keepIdx {2,3}, removeIdx {4}, which is
      // the set appended, and appendIdx {1}, which is the set removed; 2 and 3 are updated in
      // place.
      var keepIdx = Channels.Select(d => d.Index).Intersect(newChanCfg.Select(d => d.Index)).ToList();
      var removeIdx = newChanCfg.Select(d => d.Index).Except(keepIdx);
      var appendIdx = Channels.Select(d => d.Index).Except(keepIdx).ToList();

        // remove 
      foreach (var chanIndex in appendIdx)
        Channels.Remove(Channels.FirstOrDefault(d => d.Index == chanIndex));
        // append
      foreach (var chanIndex in removeIdx)
        Channels.Add(new ChannelInfoViewModel(newChanCfg.FirstOrDefault(d => d.Index == chanIndex)));
        // update
      foreach (var chanIndex in keepIdx)
        Channels.FirstOrDefault(d => d.Index == chanIndex)?.Update(newChanCfg.FirstOrDefault(d => d.Index == chanIndex));
        // definit current
      if (!Channels.Any())
      {
        // An empty list clears the selection; a selection whose item was removed falls back to the
        // first channel, and one that is still present is kept.
        CurrentChannel = null;
      }
      else if (CurrentChannel == null || !Channels.Contains(CurrentChannel))
      {
        CurrentChannel = Channels[0];
      }
    }

    /// <summary>
    /// Marks channels as bearing or not from the latest bearing list, matched by ChannelNumber
    /// rather than Index.
    /// </summary>
    private void UpdatePollPelengList(Sample<SPelengAdvV4> obj)
    {
      if (obj.IsError || obj.Value == default(SPelengAdvV4)) return;

      var pelengList = obj.Value.Peleng;

      var pelengDictionaryByChanNumber = new SortedList<long, SPelengSliceV4>();
      // When several slices share a channel number, the first one is kept and later ones are
      // ignored.
      for (var i = 0; i<pelengList.Length; i++ )
        if (!pelengDictionaryByChanNumber.ContainsKey(pelengList[i].ChannelNumber)) pelengDictionaryByChanNumber.Add(pelengList[i].ChannelNumber, pelengList[i] );

      foreach (var channel in Channels)
      {
        if (!pelengDictionaryByChanNumber.ContainsKey(channel.ChannelNumber))
        {
          // A channel missing from the list loses its back direction and bearing flag, which also
          // stops pattern requests for it.
          channel.BackDirection = null;
          channel.IsBearing = false;
          continue;
        }

        channel.IsBearing = true;

        // Peleng is divided by 100, so 4500 gives 45.0.
        var bearing = pelengDictionaryByChanNumber[channel.ChannelNumber].Peleng/100.0;
        
        // Out-of-range values are wrapped: 400 becomes 40 and -30 becomes 330; exactly 360 is left
        // as it is.
        if (bearing > 360 || bearing < 0)
          if (bearing > 360)
            bearing = bearing % 360;
          else
            bearing = bearing % 360 + 360;

        // The result is the opposite bearing: 45 gives 225 and 330 gives 150.
        channel.BackDirection = (bearing < 180) ? (bearing + 180) : (bearing - 180);
      }
    }



    public void Dispose()
    {
      _configSampler?.Dispose();
      _patternSampler?.Dispose();
      _pelengSampler?.Dispose();
      _cancel?.Cancel(false);
    }
  }
}
