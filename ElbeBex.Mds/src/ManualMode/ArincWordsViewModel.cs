/*
 * Hosts the ARINC-429 words widget for manual mode. It owns an input/output selector, two
 * per-channel technical statistics panels, and ILS and VOR word sets, and wires them all to an
 * IAscd driver in Init. A sampler polls channel statistics, gated by _isPolling and visibility.
 * Connected-block changes choose which word set receives source ID, channel and send-type events,
 * and connection changes switch the widget's availability state. Selector samples are fanned out
 * to child items that observe them.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using CommonKit;
using ElbeBex.View;

namespace ElbeBex.Mds.ManualMode
{
  public class ArincWordsViewModel : WidgetViewModel, IObserver<Sample<BIlsOutputSelector>>, IObserver<Sample<BVorOutputSelector>>, IActivatable, IEventHanlde<SourceIdChangeEvent>, IEventHanlde<ArincChannelChangeEvent>, IEventHanlde<CommonSendingTypeChangeEvent>
  {
    private readonly IWindowManager _windowManager;
    private readonly iDeviceLibrary _lib;
    private ConnectionState _connectionState;

    /// <summary>
    /// Activate sets this and Deactivate clears it. While it is false, the sampler yields a null
    /// result without calling the driver, and both statistics subscriptions drop every sample.
    /// </summary>
    private bool _isPolling;
    /// <summary>
    /// Word set that receives the event handlers' updates. WordSetUpdate chooses it from the
    /// connected block, and it is null for blocks that have no word set, so events are then
    /// ignored.
    /// </summary>
    private IWordsSetViewModel _wordsSet;

    public InputOutputSelectorViewModel InputOutputSelector { get; set; }
    public TechnicalStatisticsViewModel TechnStatCh1 { get; }
    public TechnicalStatisticsViewModel TechnStatCh2 { get; }

    private IlsWordsSetViewModel _ilsWordsSet;
    public IlsWordsSetViewModel IlsWordsSet
    {
      get { return _ilsWordsSet; }
      private set
      {
        // Skips the change notification when the same instance is assigned again; the VOR property
        // below does the same.
        if (Equals(value, _ilsWordsSet)) return;
        _ilsWordsSet = value;
        NotifyOfPropertyChange(() => IlsWordsSet);
      }
    }

    private VorWordsSetViewModel _vorWordsSet;
    public VorWordsSetViewModel VorWordsSet
    {
      get { return _vorWordsSet; }
      private set
      {
        if (Equals(value, _vorWordsSet)) return;
        _vorWordsSet = value;
        NotifyOfPropertyChange(() => VorWordsSet);
      }
    }

    protected override void OnViewLoaded(object view)
    {
      UpdatePanelTemaplte(WidgetPanelType.StackPanelHorizontal);
      base.OnViewLoaded(view);
    }

    public ArincWordsViewModel(IWindowManager windowManager, iDeviceLibrary lib)
    {
      DisplayName = "Слова ARINC-429";
      _windowManager = windowManager;
      _lib = lib;

      // Each child is built and activated in one expression, so the public properties are set
      // before the constructor returns; InputOutputSelector still needs Init before use.
      ActivateItem(InputOutputSelector = new InputOutputSelectorViewModel(windowManager, lib));

      // Both statistics panels take the same sample type and differ only in the lambdas that pick
      // Channel1 or Channel2 and its title.
      ActivateItem(TechnStatCh1 = new TechnicalStatisticsViewModel(a => a.Channel1ItemProxyType().Title, a => a.Channel1));
      ActivateItem(TechnStatCh2 = new TechnicalStatisticsViewModel(a => a.Channel2ItemProxyType().Title, a => a.Channel2));
    }

    private readonly TimeSpan _period = TimeSpan.FromMilliseconds(750);

    /// <summary>
    /// Must run before Activate or Deactivate, which dereference the word sets created here. Each
    /// subscription is tied to Cancel, so cancelling that token ends them.
    /// </summary>
    public async void Init(IAscd driver)
    {
      InputOutputSelector.Init(driver, Cancel);

      // Built with a 100 ms timing and _period (750 ms). When not polling, the callback returns a
      // completed null task instead of querying the driver.
      var techStatSampler = new CallbackSampler<SArincTechStatsChannels>(TimeSpan.FromMilliseconds(100), _period,
        () => _isPolling ? driver.Driver.ArincTechStatsChannels() : Task.FromResult<SArincTechStatsChannels>(null), Cancel);

      // Disposes the sampler once Cancel is cancelled.
      Cancel.Register(() => { techStatSampler?.Dispose(); });

      techStatSampler
        .Where(_ => _isPolling && IsVisible)
        .Subscribe(TechnStatCh1, Cancel);

      techStatSampler
        .Where(_ => _isPolling && IsVisible)
        .Subscribe(TechnStatCh2, Cancel);

      // Each word set is seeded with the current connected-block value directly, without waiting
      // for a BlocksConnected notification.
      IlsWordsSet = new IlsWordsSetViewModel(driver, _lib);
      IlsWordsSet.Init(Cancel);
      IlsWordsSet.OnNext(driver.BlocksConnected.Value);

      VorWordsSet = new VorWordsSetViewModel(driver, _lib);
      VorWordsSet.Init(Cancel);
      VorWordsSet.OnNext(driver.BlocksConnected.Value);

      driver.BlocksConnected.Subscribe(WordSetUpdate, Cancel);
      driver.Connection.Subscribe(UpdateConnectionState, Cancel);

      // Selects _wordsSet for the current block straight away, in the same way as the seeding
      // above.
      WordSetUpdate(driver.BlocksConnected.Value);

      // Visibility drives polling: becoming visible calls Activate, and hiding calls Deactivate.
      OnVisible.Subscribe(a =>
      {
        if (a)
        {
          Activate();
        }
        else
        {
          Deactivate();
        }
      });
    }

    /// <summary>
    /// Example: Vor routes events to VorWordsSet, while UrbA, UrbArinc and AscdDmi clear the
    /// target. A value outside the listed members throws ArgumentOutOfRangeException.
    /// </summary>
    private void WordSetUpdate(EConnectedBlocksEnum value)
    {
      switch (value)
      {
        case EConnectedBlocksEnum.UrbA:
        case EConnectedBlocksEnum.UrbArinc:
          _wordsSet = null;
          break;
        case EConnectedBlocksEnum.AscdDpmvvvd:
          _wordsSet = IlsWordsSet;
          break;
        case EConnectedBlocksEnum.Vor:
          _wordsSet = VorWordsSet;
          break;
        case EConnectedBlocksEnum.AscdDmi:
          _wordsSet = null;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    public void UpdateConnectionState(ConnectionState value)
    {
      _connectionState = value;
      // Only Disconnected marks the widget unavailable. Connecting sets IsUnavalabale to false but
      // calls neither SetAvalable nor SetUnavalable, so the displayed state stays as it was.
      IsUnavalabale = value == ConnectionState.Disconnected;

      switch (_connectionState)
      {
        case ConnectionState.Disconnected:
          SetUnavalable("Нет подключения", "lan_disconnect", null, Brushes.Red);
          break;
        case ConnectionState.Connected:
          SetAvalable();
          break;
        case ConnectionState.Connecting:
          break;
        default:
          // Any other state shows its enum name, formatted with "G", as the message.
          SetUnavalable(_connectionState.ToString("G"), "lan_disconnect", null, Brushes.Red);
          break;
      }
    }

    public override System.Threading.Tasks.Task<bool> Init(System.Threading.CancellationToken cancelToken)
    {
      // Marks the widget visible before base initialisation runs.
      IsVisible = true;
      return base.Init(cancelToken);
    }

    public void OnNext(Sample<BIlsOutputSelector> value)
    {
      // Only child items that implement the matching observer get the sample; the as-cast yields
      // null for the rest and IgnoreNulls drops them.
      foreach (var observer in Items.Select(a => a as IObserver<Sample<BIlsOutputSelector>>).IgnoreNulls())
      {
        observer.OnNext(value);
      }
    }

    public void OnNext(Sample<BVorOutputSelector> value)
    {
      foreach (var observer in Items.Select(a => a as IObserver<Sample<BVorOutputSelector>>).IgnoreNulls())
      {
        observer.OnNext(value);
      }
    }

    public void OnError(Exception error)
    {
    }

    public void OnCompleted()
    {
    }

    public void Activate()
    {
      _isPolling = true;
      IlsWordsSet.Activate();
      VorWordsSet.Activate();
    }

    public void Deactivate()
    {
      _isPolling = false;
      IlsWordsSet.Deactivate();
      VorWordsSet.Deactivate();
    }

    /// <summary>
    /// All three handlers forward to the matching Update overload of the current word set and do
    /// nothing when none is selected.
    /// </summary>
    public void Hanlde(SourceIdChangeEvent message)
    {
      _wordsSet?.Update(message.SourceId);
    }

    public void Hanlde(ArincChannelChangeEvent message)
    {
      _wordsSet?.Update(message.ArincChannel);
    }

    public void Hanlde(CommonSendingTypeChangeEvent message)
    {
      _wordsSet?.Update(message.TypeSend);
    }
  }
}
