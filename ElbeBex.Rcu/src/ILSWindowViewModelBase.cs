/*
 * Drives a Caliburn.Micro window that monitors and edits per-channel readings and limits of an ILS
 * device reached through UrbNet. Init opens the configuration device and the RCU driver,
 * initializes the ILS driver a subclass creates, binds right-panel view models to RCU observables,
 * builds four parallel channel collections and starts a two-second poll of SDM, DDM and MAG
 * values. Limits are read into all four collections, and the SDM, DDM and MAG views are then
 * filtered to channels flagged as controlled. Subscriptions gather in Handlers and are disposed,
 * together with the drivers, in CanClose. Two int flags updated with Interlocked keep polls and
 * limit reads from overlapping themselves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Caliburn.Micro;
using NLog;
using ElbeBex.UrbNet;
using ElbeBex.Core;
using ElbeBex.Core.Extentions;
using ElbeBex.View;
using Observable = System.Reactive.Linq.Observable;

namespace ElbeBex.Rcu
{
  /// <summary>
  /// Subclasses only supply CreateILSDriver; everything else here works through the IILSDriver2
  /// interface, so any driver returning arrays indexed by channel fits.
  /// </summary>
  public abstract class ILSWindowViewModelBase : Conductor<IScreen>.Collection.AllActive
  {
    protected readonly IWindowManager WindowManager;
    private string _subjectName;
    private bool _isProcessing;
    private string _stateMessage;
    private bool _isErrorState;
    protected IILSDriver2 ILS;
    protected ICfgComplexDevice Cfg;
    protected IRcuDriver Rcu;
    private ComplexStateViewModel _complexState;
    private SwitchingKitsViewModel _complexControl;
    private EnvironmentViewModel _environment;
    private PowerSupplyViewModel _powerSupplyKit1;
    private PowerSupplyViewModel _powerSupplyKit2;
    private int _selectedIndex;
    /// <summary>
    /// 0 while idle, 1 while UpdateChannelsLimits runs; changed only through Interlocked so callers
    /// on different threads see one owner.
    /// </summary>
    private int _updateLimitsBusy;
    private object _icon;
    private KitStatViewModel _kitStat;
    /// <summary>
    /// Same 0/1 guard as _updateLimitsBusy, for the periodic RTT poll.
    /// </summary>
    private int _updateChannelRttBusy;
    protected abstract IILSDriver2 CreateILSDriver();

    /// <summary>
    /// Every subscription created here is added so CanClose can dispose it; the RTT timer keeps
    /// firing until its entry is disposed.
    /// </summary>
    protected readonly List<IDisposable> Handlers = new List<IDisposable>();
    protected Logger Logger = LogManager.GetCurrentClassLogger();

    protected ILSWindowViewModelBase(IWindowManager windowManager)
    {
      WindowManager = windowManager;
      DisplayName = RS.ILSWindowViewModelBase_ILSWindowViewModelBase_DisplayName;
      SDM = new BindableCollection<ILSChannelStreamViewModel>();
      DDM = new BindableCollection<ILSChannelStreamViewModel>();
      MAG = new BindableCollection<ILSChannelStreamViewModel>();
      Control = new BindableCollection<ILSChannelStreamViewModel>();
      Icon = Application.Current.Resources ["appbar_medical_pulse"];
      // Stays true until the view has loaded, when OnViewLoaded clears it.
      IsProcessing = true;
    }

    public object Icon
    {
      get { return _icon; }
      set
      {
        if (Equals(value, _icon))
          return;
        _icon = value;
        NotifyOfPropertyChange(() => Icon);
      }
    }

    /// <summary>
    /// Order matters: Cfg and Rcu must exist before ILS.Init, which takes both, and the channel
    /// collections must be filled before UpdateChannelsLimits indexes into them. Any awaited
    /// failure jumps to the catch, so drivers already assigned stay in their fields, and CanClose
    /// disposes whichever are non-null.
    /// </summary>
    public virtual async Task Init(DeviceInfo info)
    {
      try
      {
        SubjectName = info.DisplayName;
        DisplayName = RS.ILSWindowViewModelBase_Init_DisplayName + info.DisplayName;
        StartProcess(RS.ILSWindowViewModelBase_Init_ProcessStart);
        ILS = CreateILSDriver();
        Cfg = await UrbNetHelper.GetCfgComplex(UrbNetService.Instance).OpenDevice(info.VirtualPath);
        Rcu = UrbNetHelper.GetRcu(UrbNetService.Instance);
        await Rcu.Init(info.VirtualPath, TimeSpan.FromSeconds(1));
        await ILS.Init(info.VirtualPath, Cfg, Rcu);
        InitRightPanel(Rcu);
        InitRttChannels(ILS);
        // InitKitStat is async void and not awaited, so Init may finish before KitStat has
        // subscribed; it shows its own errors, which do not reach the catch below.
        InitKitStat(info.VirtualPath);
        await UpdateChannelsLimits();
        StopProcess(RS.ILSWindowViewModelBase_Init_ProcessStop, false);
      }
      catch (Exception ex)
      {
        WindowManager.ShowError(RS.ILSWindowViewModelBase_Init_ErrorCaption,
                                RS.ILSWindowViewModelBase_Init_ErrorMessage,
                                ex);
        StopProcess(RS.ILSWindowViewModelBase_Init_ErrorProcess, true);
      }
    }


    /// <summary>
    /// Clears the busy flag set in the constructor once the view is on screen.
    /// </summary>
    protected override void OnViewLoaded(object view)
    {
      base.OnViewLoaded(view);
      IsProcessing = false;
    }

    /// <summary>
    /// Adds one entry per channel to each of the four collections, so index i means channel i in
    /// all of them; the Control list uses the SDM view model type.
    /// </summary>
    private void InitRttChannels(IILSDriver2 loc)
    {
      for (var i = 0; i < loc.GetChannelsCount(); i++)
      {
        Control.Add(new SDMChannelStreamViewModel(i, loc) {DisplayName = loc.GetChannelDisplayName(i)});
        SDM.Add(new SDMChannelStreamViewModel(i, loc) {DisplayName = loc.GetChannelDisplayName(i)});
        DDM.Add(new DDMChannelStreamViewModel(i, loc) {DisplayName = loc.GetChannelDisplayName(i)});
        MAG.Add(new MAGChannelStreamViewModel(i, loc) {DisplayName = loc.GetChannelDisplayName(i)});
      }

      // First tick comes after 1 ms, then every 2 seconds; disposing this entry in CanClose stops
      // the polling.
      Handlers.Add(
                   Observable.Timer(TimeSpan.FromMilliseconds(1), TimeSpan.FromSeconds(2))
                             .Subscribe(
                                        _ =>
                                          {
                                            UpdateChannelRtt();
                                          })
                  );
    }
    /// <summary>
    /// CompareExchange swaps in 1 only when the flag is 0 and returns the old value, so a second
    /// call made while one is awaiting ReadAllLimits returns at once instead of queuing. For
    /// example, two quick SelectedIndex changes give one read, not two.
    /// </summary>
    private async Task UpdateChannelsLimits()
    {
      if (Interlocked.CompareExchange(ref _updateLimitsBusy, 1, 0) != 0)
        return;
      try
      {
        var limitses = await ILS.ReadAllLimits();
        // One limit record per channel feeds the same index in all four collections, so the array
        // must not be longer than the channel count.
        for (var i = 0; i < limitses.Length; i++)
        {
          SDM[i].UpdateLimit(limitses[i]);
          DDM[i].UpdateLimit(limitses[i]);
          MAG[i].UpdateLimit(limitses[i]);
          Control[i].UpdateLimit(limitses[i]);
        }
        // Refilters after the reread, since limits carry the controlled flag the filter uses.
        UpdateControlFilter();
      }
      catch (Exception ex)
      {
        Logger.Warn(ex, "Error update rtt limits");
        // A failed read marks the SDM, DDM and MAG entries as having unknown limits, not stale
        // ones.
        foreach (var channelStreamViewModel in SDM.Concat(DDM).Concat(MAG))
        {
          channelStreamViewModel.SetUnknownLimits();
        }
      }
      finally
      {
        // Runs even after an exception, so the next call is not locked out.
        Interlocked.Exchange(ref _updateLimitsBusy, 0);
      }
    }
    /// <summary>
    /// Called from the timer as async void, so every error must be handled inside. The three reads
    /// are awaited in turn: a null array marks only that group unknown, while an exception in any
    /// read marks all three groups unknown.
    /// </summary>
    private async void UpdateChannelRtt()
    {
      // If the previous poll is still awaiting, for example when the device takes longer than 2
      // seconds to answer, this tick is skipped rather than stacked.
      if (Interlocked.CompareExchange(ref _updateChannelRttBusy, 1, 0) != 0)
        return;

      try
      {
        var sdmRtt = await ILS.GetSDMRtt();
        if (sdmRtt != null)
          for (var i = 0; i < sdmRtt.Length; i++)
          {
            SDM[i].UpdateValue(sdmRtt[i]);
          }
        else
          SDM.ForEach(s =>
                        {
                          s.SetUnknownValue();
                        });

        var ddmRtt = await ILS.GetDDMRtt();
        if (ddmRtt != null)
          for (var i = 0; i < ddmRtt.Length; i++)
          {
            DDM[i].UpdateValue(ddmRtt[i]);
          }
        else
          DDM.ForEach(s =>
                        {
                          s.SetUnknownValue();
                        });

        var magRtt = await ILS.GetMAGRtt();
        if (magRtt != null)
          for (var i = 0; i < magRtt.Length; i++)
          {
            MAG[i].UpdateValue(magRtt[i]);
          }
        else
          MAG.ForEach(s =>
                        {
                          s.SetUnknownValue();
                        });
      }
      catch (Exception ex)
      {
        Logger.Warn(ex, "Error update rtt");
        foreach (var channelStreamViewModel in SDM.Concat(DDM).Concat(MAG))
        {
          channelStreamViewModel.SetUnknownValue();
        }
      }
      finally
      {
        Interlocked.Exchange(ref _updateChannelRttBusy, 0);
      }
    }

    /// <summary>
    /// Parallel collections: SDM[i], DDM[i], MAG[i] and Control[i] all describe channel i.
    /// </summary>
    public BindableCollection<ILSChannelStreamViewModel> SDM { get; set; }
    public BindableCollection<ILSChannelStreamViewModel> DDM { get; set; }
    public BindableCollection<ILSChannelStreamViewModel> MAG { get; set; }
    public BindableCollection<ILSChannelStreamViewModel> Control { get; set; }

    public string SubjectName
    {
      get { return _subjectName; }
      set
      {
        if (value == _subjectName) return;
        _subjectName = value;
        NotifyOfPropertyChange(() => SubjectName);
      }
    }

    public bool IsProcessing
    {
      get { return _isProcessing; }
      set
      {
        if (value.Equals(_isProcessing)) return;
        _isProcessing = value;
        NotifyOfPropertyChange(() => IsProcessing);
      }
    }
    
    /// <summary>
    /// Marks the window busy with a status message and clears any earlier error state.
    /// </summary>
    private void StartProcess(string message)
    {
      IsProcessing = true;
      StateMessage = message;
      IsErrorState = false;
    }

    public string StateMessage
    {
      get { return _stateMessage; }
      set
      {
        if (value == _stateMessage) return;
        _stateMessage = value;
        NotifyOfPropertyChange(() => StateMessage);
      }
    }

    /// <summary>
    /// Clears the busy flag and status message; isError decides whether the window stays in error
    /// state.
    /// </summary>
    private void StopProcess(string message, bool isError)
    {
      IsProcessing = false;
      StateMessage = null;
      IsErrorState = isError;
    }

    public bool IsErrorState
    {
      get { return _isErrorState; }
      set
      {
        if (value.Equals(_isErrorState)) return;
        _isErrorState = value;
        NotifyOfPropertyChange(() => IsErrorState);
      }
    }
    /// <summary>
    /// KitStat is assigned before its Init is awaited, so the view can bind to it at once; the
    /// disposable Init returns joins Handlers.
    /// </summary>
    private async void InitKitStat(string pcVirtualPath)
    {
      KitStat = new KitStatViewModel();

      try
      {
        Handlers.Add(await KitStat.Init(pcVirtualPath));
      }
      catch (Exception ex)
      {
        WindowManager.ShowError(RS.ILSWindowViewModelBase_Init_ErrorCaption,
                                RS.ILSWindowViewModelBase_Init_ErrorMessage,
                                ex);
        StopProcess(RS.ILSWindowViewModelBase_Init_ErrorProcess, true);
      }
    }
    /// <summary>
    /// ComplexState observes both the connection and the status stream; the environment and the two
    /// supply panels each get a projection of the status record.
    /// </summary>
    private void InitRightPanel(IRcuDriver rcu)
    {
      ComplexState = new ComplexStateViewModel(false);
      Handlers.Add(rcu.Connection.Subscribe(ComplexState));
      Handlers.Add(rcu.Status.Subscribe(ComplexState));

      ComplexControl = new SwitchingKitsViewModel(rcu);

      Environment = new EnvironmentViewModel();
      Handlers.Add(rcu.Status.Select(s => s.Environment).Subscribe(Environment));

      PowerSupplyKit1 = new PowerSupplyViewModel();
      Handlers.Add(rcu.Status.Select(s => s.Suply1).Subscribe(PowerSupplyKit1));

      PowerSupplyKit2 = new PowerSupplyViewModel();
      Handlers.Add(rcu.Status.Select(s => s.Suply2).Subscribe(PowerSupplyKit2));
    }

    public ComplexStateViewModel ComplexState
    {
      get { return _complexState; }
      set
      {
        if (Equals(value, _complexState)) return;
        _complexState = value;
        NotifyOfPropertyChange(() => ComplexState);
      }
    }

    public KitStatViewModel KitStat
    {
      get { return _kitStat; }
      set
      {
        if (Equals(value, _kitStat)) return;
        _kitStat = value;
        NotifyOfPropertyChange(() => KitStat);
      }
    }

    public SwitchingKitsViewModel ComplexControl
    {
      get { return _complexControl; }
      set
      {
        if (Equals(value, _complexControl)) return;
        _complexControl = value;
        NotifyOfPropertyChange(() => ComplexControl);
      }
    }

    public EnvironmentViewModel Environment
    {
      get { return _environment; }
      set
      {
        if (Equals(value, _environment)) return;
        _environment = value;
        NotifyOfPropertyChange(() => Environment);
      }
    }

    public PowerSupplyViewModel PowerSupplyKit1
    {
      get { return _powerSupplyKit1; }
      set
      {
        if (Equals(value, _powerSupplyKit1)) return;
        _powerSupplyKit1 = value;
        NotifyOfPropertyChange(() => PowerSupplyKit1);
      }
    }

    public PowerSupplyViewModel PowerSupplyKit2
    {
      get { return _powerSupplyKit2; }
      set
      {
        if (Equals(value, _powerSupplyKit2)) return;
        _powerSupplyKit2 = value;
        NotifyOfPropertyChange(() => PowerSupplyKit2);
      }
    }

    /// <summary>
    /// A page change rereads limits on a pool task; the async lambda's inner task is not awaited,
    /// and the busy flag drops overlapping rereads.
    /// </summary>
    public int SelectedIndex
    {
      get { return _selectedIndex; }
      set
      {
        if (value == _selectedIndex) return;
        _selectedIndex = value;
        NotifyOfPropertyChange(() => SelectedIndex);
        Task.Factory.StartNew(() => UpdateChannelsLimits());
      }
    }

    /// <summary>
    /// A null dialog result means cancel. Otherwise current limits are read fresh from the device,
    /// only the narrow part is changed, the whole record is written back, and a final read shows
    /// what the device actually stored.
    /// </summary>
    public async void EditNarrow(ILSChannelStreamViewModel strm)
    {
      try
      {
        var result = WindowManager.ShowEditLimitDialog(strm.DisplayName,
                                                       RS.ILSWindowViewModelBase_EditNarrow_DisplayName.FormatWith(strm.DisplayName),
                                                       strm.Narrow.LastLimits);

        if (result == null)
          return;

        var limits = await ILS.ReadLimits(strm.AntNumber);
        strm.SetNarrowLimit(limits, result);
        await ILS.WriteLimits(strm.AntNumber, limits);
        strm.UpdateLimit(await ILS.ReadLimits(strm.AntNumber));
      }
      catch (Exception ex)
      {
        WindowManager.ShowError(RS.ILSWindowViewModelBase_EditNarrow_ErrorCaption,
                                RS.ILSWindowViewModelBase_EditNarrow_ErrorMessage, ex);
      }
    }


    /// <summary>
    /// Same read, modify, write and reread cycle as EditNarrow, applied to the wide limits.
    /// </summary>
    public async void EditWide(ILSChannelStreamViewModel strm)
    {
      try
      {
        var result = WindowManager.ShowEditLimitDialog(strm.DisplayName,
                                                       RS.ILSWindowViewModelBase_EditWide_DisplayName.FormatWith(strm.DisplayName),
                                                       strm.Wide.LastLimits);

        if (result == null)
          return;

        var limits = await ILS.ReadLimits(strm.AntNumber);
        strm.SetWideLimit(limits, result);
        await ILS.WriteLimits(strm.AntNumber, limits);
        strm.UpdateLimit(await ILS.ReadLimits(strm.AntNumber));
      }
      catch (Exception ex)
      {
        WindowManager.ShowError(RS.ILSWindowViewModelBase_EditWide_ErrorCaption,
                                RS.ILSWindowViewModelBase_EditWide_ErrorMessage, ex);
      }
    }
    
    /// <summary>
    /// Copies the stream's IsControled flag into the device record, writes it, rereads it, then
    /// refilters so the channel appears in or disappears from the SDM, DDM and MAG views.
    /// </summary>
    public async void EditControl(ILSChannelStreamViewModel strm)
    {
      try
      {
        var limits = await ILS.ReadLimits(strm.AntNumber);
        limits.IsControled = strm.IsControled;
        await ILS.WriteLimits(strm.AntNumber, limits);
        strm.UpdateLimit(await ILS.ReadLimits(strm.AntNumber));

        UpdateControlFilter();
      }
      catch (Exception ex)
      {
        WindowManager.ShowError(RS.ILSWindowViewModelBase_EditControl_ErrorCaption,
                                RS.ILSWindowViewModelBase_EditControl_ErrorMessage, ex);
      }
    }

    /// <summary>
    /// Returns to the shell window and then closes this one.
    /// </summary>
    public void OpenShell()
    {
      IoC.Get<IWindowManager>().BackToShell();
      TryClose();
    }

    /// <summary>
    /// Disposes subscriptions first so no poll or status callback reaches a driver being torn down,
    /// then disposes ILS, Rcu and Cfg in that order; the null checks cover an Init that failed part
    /// way. Closing is always approved.
    /// </summary>
    public override async void CanClose(Action<bool> callback)
    {
      foreach (var handler in Handlers)
      {
        handler.Dispose();
      }

      if (ILS != null)
        await ILS.DisposeAsync();
      if (Rcu != null)
        await Rcu.DisposeAsync();
      if (Cfg != null)
        await Cfg.DisposeAsync();

      callback(true);
    }


    /// <summary>
    /// The Control list is not filtered, so it keeps every channel available for toggling.
    /// </summary>
    public void UpdateControlFilter()
    {
      UpdateControlFilter(SDM);
      UpdateControlFilter(DDM);
      UpdateControlFilter(MAG);
    }

    private void UpdateControlFilter(BindableCollection<ILSChannelStreamViewModel> items)
    {
      // Runs on the UI thread because the collection view belongs to the dispatcher, while callers
      // such as the timer or a pool task may run elsewhere.
      Execute.OnUIThread(() =>
                           {
                             var view = CollectionViewSource.GetDefaultView(items);
                             if (view == null)
                               return;
                             // Assigning Filter refreshes the view; items that are not
                             // ILSChannelStreamViewModel always pass, and the rest show only while
                             // IsControled is true.
                             view.Filter = s =>
                                           {
                                             var channelStreamViewModel = s as ILSChannelStreamViewModel;
                                             if (channelStreamViewModel == null)
                                               return true;
                                             return channelStreamViewModel.IsControled;
                                           };
                           });

    }
  }
}
