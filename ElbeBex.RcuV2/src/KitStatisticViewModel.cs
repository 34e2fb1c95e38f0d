/*
 * Shows the accumulated working time of two kits, refreshed from the device every 30 seconds, and
 * lets the user reset both counters to zero. Init wires everything: it stores the driver and
 * tracer, builds a CallbackSampler that calls GetKitStat, and subscribes this observer so that
 * OnNext receives each result or error. ResetStatistic asks for confirmation, writes a zero
 * KitStat and records the reset with the current user. It then calls the sampler's ManualUpdate.
 * Dispose releases the sampler and the subscription once.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services.Beacons;
using Net.Services.Rcu;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
  public class KitStatisticViewModel : Screen, IObserver<Sample<KitStat>>, IDisposable
  {
    public KitStatisticViewModel(IAuthService auth)
    {
      _auth        = auth;
      DisplayName  = RS.KitStatisticViewModel_WorkTime;
      Kit1Title    = RS.KitStatisticViewModel_Kit1;
      Kit2Title    = RS.KitStatisticViewModel_Kit2;
    }

    public void OnNext(Sample<KitStat> value)
    {
      if (value.IsError)
      {
        // A failed read shows the Unknown text for both kits and flips the state flags; the flags
        // already start in the unknown state before the first sample.
        Kit1Value = Kit2Value = RS.KitStatisticViewModel_Unknown;
        IsNormal  = false;
        IsUnknown = true;
        return;
      }
      IsNormal  = true;
      IsUnknown = false;
      // Hours are whole total hours and minutes the 0–59 remainder: 27 h 5 min gives TotalHours
      // 27.08…, so the format receives 27 and 5.
      Kit1Value = string.Format(RS.KitStatisticViewModel_TimeFormat, (int)value.Value.Kit1.TotalHours, value.Value.Kit1.Minutes);
      Kit2Value = string.Format(RS.KitStatisticViewModel_TimeFormat, (int)value.Value.Kit2.TotalHours, value.Value.Kit2.Minutes);
    }

    private bool _isNormal;
    private bool _isUnknown = true;

    public bool IsNormal
    {
      get { return _isNormal; }
      set
      {
        if (value == _isNormal) return;
        _isNormal = value;
        NotifyOfPropertyChange();
      }
    }

    public bool IsUnknown
    {
      get { return _isUnknown; }
      set
      {
        if (value == _isUnknown) return;
        _isUnknown = value;
        NotifyOfPropertyChange();
      }
    }

    private          string                                 _kit1Title;

    public string Kit1Title
    {
      get { return _kit1Title; }
      set
      {
        if (value == _kit1Title) return;
        _kit1Title = value;
        NotifyOfPropertyChange();
      }
    }

    private          string                                 _kit1Value;

    public string Kit1Value
    {
      get { return _kit1Value; }
      set
      {
        if (value == _kit1Value) return;
        _kit1Value = value;
        NotifyOfPropertyChange();
      }
    }

    private          string                                 _kit2Title;

    public string Kit2Title
    {
      get { return _kit2Title; }
      set
      {
        if (value == _kit2Title) return;
        _kit2Title = value;
        NotifyOfPropertyChange();
      }
    }

    private          string                                 _kit2Value;

    public string Kit2Value
    {
      get { return _kit2Value; }
      set
      {
        if (value == _kit2Value) return;
        _kit2Value = value;
        NotifyOfPropertyChange();
      }
    }

    public void OnError(Exception error)
    {
    }

    public void OnCompleted()
    {
    }

    private async void InternalResetStatistic()
    {
      // There is nothing to reset before Init has set the driver.
      if (_driver == null)
        return;
      var res = IoC.Get<IWindowManager>().AskUserYesNo(RS.KitStatisticViewModel_ResetStatistic_YesNoCaption, RS.KitStatisticViewModel_ResetStatistic_YesNoMessage, MessageBoxIconType.Question, null);
      if (!res)
        return;
      try
      {
        // The reset button is disabled while the writes run, and it is re-enabled on both success
        // and failure.
        CanResetStatistic = false;
        var kitStat = new KitStat(TimeSpan.Zero, TimeSpan.Zero);
        // Zero is written first; the tracer record and sampler update happen only if this write
        // succeeds.
        await _driver.SetKitStat(kitStat);
        // Records the reset with the current user's name and the driver's device path.
        await _rcuTracer.ResetWorkTime(_auth.CurrentUser.UserName, _driver.DevicePath);
        // ManualUpdate is called only after both writes have succeeded.
        _sampler.ManualUpdate();
        CanResetStatistic = true;
      }
      catch (Exception e)
      {
        CanResetStatistic = true;
        // Any exception from the writes or the tracer re-enables the button and is shown to the
        // user in an error box.
        IoC.Get<IWindowManager>().ShowError(RS.KitStatisticViewModel_ResetStatistic_Caption, RS.KitStatisticViewModel_ResetStatistic_Message, e);
      }
    }

    private bool                                    _canResetStatistic;
    private readonly IAuthService                   _auth;
    private CallbackSampler<KitStat>                _sampler;
    private IDisposable                             _subscribe;
    private IKitStatisticControl                    _driver;
    private RcuCTracer                              _rcuTracer;
    private static readonly TimeSpan KitStatisticTimer = TimeSpan.FromSeconds(30);

    public bool CanResetStatistic
    {
      get { return _canResetStatistic; }
      set
      {
        if (value == _canResetStatistic) return;
        _canResetStatistic = value;
        NotifyOfPropertyChange();
      }
    }

    public void ResetStatistic()
    {
      // Runs the async void method through StartNew, and nothing is awaited here. Exceptions
      // raised inside its try block are handled in that method.
      Task.Factory.StartNew(InternalResetStatistic);
    }

    private bool _isOneKit;

    public new bool IsOneKit
    {
      get { return _isOneKit; }
      set
      {
        if (value == _isOneKit) return;
        _isOneKit = value;
        NotifyOfPropertyChange();
      }
    }

    public void Init(IKitStatisticControl driverKitStatistic, RcuCTracer rcuTracer, Card card)
    {
      // A single-kit card relabels Kit1 as equipment; Kit2 values are still filled from each
      // sample.
      IsOneKit = card.Kits == EReserveCapsEnum.Single;
      if (IsOneKit)
      {
        Kit1Title = RS.KitStatisticViewModel_Init_Equipment;
      }
      _rcuTracer = rcuTracer;
      CanResetStatistic = true;
      _driver = driverKitStatistic;
      // The sampler calls GetKitStat on the KitStatisticTimer period of 30 seconds, and
      // subscribing this object routes each result to OnNext.
      _sampler = new CallbackSampler<KitStat>(KitStatisticTimer, driverKitStatistic.GetKitStat);
      _subscribe = _sampler.Subscribe(this);
    }

    private int _isDisposed;

    public void Dispose()
    {
      // CompareExchange lets only the first call through; later or concurrent calls return at
      // once.
      if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
        return;
      // Before Init, both fields are null, and the null checks turn Dispose into a no-op.
      _sampler?.Dispose();
      _subscribe?.Dispose();
    }
  }
}
