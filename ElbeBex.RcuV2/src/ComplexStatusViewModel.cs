/*
 * Shows the overall status of a complex as rows of one group: rating, connection, mode and state,
 * plus two kit rows when the card has two kits. It also beeps while the rating is abnormal.
 * Connection state and status samples arrive through two separate IObserver interfaces, and each
 * writes its own rows of the shared group. A failed sample therefore clears every row except
 * Connection. IsOneKit starts false, so Init must read the card before the kit rows behave per
 * card. DisableSound mutes beeping for DisabledTimeMs and counts down TimeLeft each second;
 * closing the screen disposes both timers.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Caliburn.Micro;
using CommonKit;
using Net.Services.Rcu;

namespace ElbeBex.RcuV2
{
  public class ComplexStatusViewModel : Screen, IObserver<ConnectionState>, IObserver<Sample<ComplexStatus>>
  {
    /// <summary>
    /// Length of the mute started by DisableSound, one hour; as a static field it is shared by
    /// every instance.
    /// </summary>
    public static TimeSpan DisabledTimeMs = TimeSpan.FromHours(1);
    public GroupValueWithStateViewModel Content => _groupValue;

    private bool _isOneKit;
    private bool _beepControlEnabled;
    /// <summary>
    /// Group of named rows exposed as Content; every update in this class writes into it by its
    /// resource display-name key.
    /// </summary>
    private readonly GroupValueWithStateViewModel _groupValue = new GroupValueWithStateViewModel();

    public ComplexStatusViewModel()
    {
      _groupValue.DisplayName = RS.ComplexStatus_DisplayName;
      _groupValue[RS.ComplexStatus_Rating].Set(StateEnum.Unknown);
      _groupValue[RS.ComplexStatus_Connection].Set(StateEnum.Unknown);
      _groupValue[RS.ComplexStatus_Mode].Set(StateEnum.Unknown);
      _groupValue[RS.ComplexStatus_State].Set(StateEnum.Unknown);

      // At design time only, feeds one connection state and one error sample so the designer shows
      // filled rows.
      if (Execute.InDesignMode)
      {
        ConnectionState[] enumValues = System.Enum.GetValues(typeof(ConnectionState)).Cast<ConnectionState>().ToArray();

        // A timer with only a due time fires once with value 0, so c % Length is 0 and the first
        // ConnectionState value is used. The error sample then sets every row but Connection back
        // to Unknown.
        Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(c =>
                                                            {
                                                              OnNext(enumValues[c % enumValues.Length]);
                                                              OnNext(new Sample<ComplexStatus>(new Exception()));
                                                            });
      }
    }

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


    /// <summary>
    /// Maps the connection stream to the Connection row: Disconnected is Error with a text,
    /// Connecting is Warning and Connected is Normal. Any other enum value throws
    /// ArgumentOutOfRangeException out of the observer.
    /// </summary>
    public void OnNext(ConnectionState value)
    {
      switch (value)
      {
        case ConnectionState.Disconnected:
          _groupValue[RS.ComplexStatus_Connection].Set(RS.ComplexStatus_OnNext_Disconnected, StateEnum.Error);

          break;
        case ConnectionState.Connecting:
          _groupValue[RS.ComplexStatus_Connection].Set(StateEnum.Warning);
          break;
        case ConnectionState.Connected:
          _groupValue[RS.ComplexStatus_Connection].Set(StateEnum.Normal);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(value), value, null);
      };
    }

    public void OnNext(Sample<ComplexStatus> data)
    {
      // A failed sample sets every row except Connection to Unknown, because connection state
      // comes from the other stream and stays valid. _prevState is kept, so beeping later compares
      // against the last good sample.
      if (data.IsError)
      {
        _groupValue.SetToUnknown(c => c.DisplayName != RS.ComplexStatus_Connection);
        return;
      }

      // Beep logic runs before the rows are updated and compares with the previous sample's rating
      // stored in _prevState.
      BeepControl(data.Value);

      InternalSet(_groupValue[RS.ComplexStatus_Rating], data.Value.Rating);
      InternalSet(data.Value.Mode);
      InternalSet(data.Value.Kit1.State, data.Value.Kit2.State, data.Value.State);

      // Kit rows are written only for two-kit cards; IsOneKit is false until Init runs, so samples
      // arriving before Init also update them.
      if (!IsOneKit)
      {
        InternalSet(_groupValue[RS.ComplexStatus_Kit1], data.Value.Kit1.Rating);
        InternalSet(_groupValue[RS.ComplexStatus_Kit2], data.Value.Kit2.Rating);
      }
    }

    /// <summary>
    /// Пользователь выключил звук.
    /// </summary>
    public void DisableSound()
    {
      // A second call while muted does nothing, so the running timers are not replaced.
      if (_disabledByUser)
        return;
      DisabledByUser = true;
      BeepControlEnabled = false;
      // One-shot timer that ends the mute after DisabledTimeMs and stops the countdown.
      // BeepControlEnabled stays false afterwards until a rating change in BeepControl or a
      // SwitchSound call turns it on.
      _disabledTimeSubscribe = Observable.Timer(DisabledTimeMs).Subscribe(_ =>
                                                                          {
                                                                            DisabledByUser = false;
                                                                            _updateTimer?.Dispose();
                                                                            _updateTimer = null;
                                                                          });
      // Start time for the countdown; each tick subtracts the time elapsed since then from
      // DisabledTimeMs.
      _startDisabled = DateTime.Now;
      _updateTimer = Observable.Timer(TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(1000)).Subscribe(_ =>
                                                                                                             {
                                                                                                               // Example: about one second after the start, 1:00:00
                                                                                                               // minus 0:00:01 is 0:59:59, shown as 59:59; the
                                                                                                               // format prints only minutes and seconds.
                                                                                                               TimeLeft = (DisabledTimeMs - (DateTime.Now - _startDisabled)).ToString("mm\\:ss");
                                                                                                             });
    }

    private string _timeLeft;
    private IDisposable _updateTimer;
    private IDisposable _disabledTimeSubscribe;
    private DateTime _startDisabled;

    public string TimeLeft
    {
      get { return _timeLeft; }
      set
      {
        if (value == _timeLeft) return;
        _timeLeft = value;
        NotifyOfPropertyChange();
      }
    }

    public bool DisabledByUser
    {
      get { return _disabledByUser; }
      set
      {
        if (value == _disabledByUser) return;
        _disabledByUser = value;
        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// Maps a device rating onto a row's state. Only RFail adds its own text; the other known
    /// ratings set the state alone, and an unlisted value throws.
    /// </summary>
    private void InternalSet(ValueWithStateViewModel valueWithStateViewModel, RatingEnum rating)
    {
      switch (rating)
      {
        case RatingEnum.U:
          valueWithStateViewModel.Set(StateEnum.Unknown);
          break;
        case RatingEnum.Nrm:
          valueWithStateViewModel.Set(StateEnum.Normal);
          break;
        case RatingEnum.Wrn:
          valueWithStateViewModel.Set(StateEnum.Warning);
          break;
        case RatingEnum.RFail:
          valueWithStateViewModel.Set(RS.ComplexStatust_RFail, StateEnum.Error);
          break;
        case RatingEnum.Err:
          valueWithStateViewModel.Set(StateEnum.Error);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(rating), rating, null);
      }
    }

    /// <summary>
    /// Sets the State row from the complex state; for On, the text depends on which kit reports On.
    /// </summary>
    private void InternalSet(KitStateEnum kit1, KitStateEnum kit2, ComplexStateEnum state)
    {
      switch (state)
      {
        case ComplexStateEnum.Off:
          _groupValue[RS.ComplexStatus_State].Set(RS.ComplexStatusViewModel_Off, StateEnum.Normal);
          break;
        case ComplexStateEnum.On:
          // If both kits are on, the Kit2 text is written last and wins. If neither is, the State
          // row keeps its previous text and state.
          if (kit1 == KitStateEnum.On)
            _groupValue[RS.ComplexStatus_State].Set(RS.ComplexStatusViewModel_CsOn1, StateEnum.Normal);
          if (kit2 == KitStateEnum.On)
            _groupValue[RS.ComplexStatus_State].Set(RS.ComplexStatusViewModel_CsOn2, StateEnum.Normal);
          break;
        case ComplexStateEnum.OnKit1:
          _groupValue[RS.ComplexStatus_State].Set(RS.ComplexStatusViewModel_On1Action, StateEnum.Normal);
          break;
        case ComplexStateEnum.OnKit2:
          _groupValue[RS.ComplexStatus_State].Set(RS.ComplexStatusViewModel_On2Action, StateEnum.Normal);
          break;
        case ComplexStateEnum.OffAction:
          _groupValue[RS.ComplexStatus_State].Set(RS.ComplexStatusViewModel_OffAction, StateEnum.Normal);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(state), state, null);
      }
    }

    /// <summary>
    /// Only remote control mode counts as Normal; service, local and debug modes show as Warning,
    /// each with its own text.
    /// </summary>
    private void InternalSet(EModeEnum mode)
    {
      switch (mode)
      {
        case EModeEnum.RemoteEn:
          _groupValue[RS.ComplexStatus_Mode].Set(RS.ComplexStatusViewModel_MRemoteControl, StateEnum.Normal);
          break;
        case EModeEnum.Service:
          _groupValue[RS.ComplexStatus_Mode].Set(RS.ComplexStatusViewModel_MService, StateEnum.Warning);
          break;
        case EModeEnum.LocalEn:
          _groupValue[RS.ComplexStatus_Mode].Set(RS.ComplexStatusViewModel_MLocalControl, StateEnum.Warning);
          break;
        case EModeEnum.Debug:
          _groupValue[RS.ComplexStatus_Mode].Set(RS.ComplexStatusViewModel_MDebug, StateEnum.Warning);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
      }
    }

    public bool BeepControlEnabled
    {
      get { return _beepControlEnabled; }
      set
      {
        if (value.Equals(_beepControlEnabled))
          return;
        _beepControlEnabled = value;
        // Keeps BeepControlDisabled the inverse of this property; the initial false/true field
        // values already match that rule.
        BeepControlDisabled = !value;
        NotifyOfPropertyChange();
      }
    }

    private bool _beepControlDisabled = true;

    public bool BeepControlDisabled
    {
      get { return _beepControlDisabled; }
      set
      {
        if (value == _beepControlDisabled) return;
        _beepControlDisabled = value;
        NotifyOfPropertyChange();
      }
    }


    private ComplexStatus _prevState;
    private bool          _beepOff;
    private bool          _disabledByUser;

    public new bool BeepOff
    {
      get { return _beepOff; }
      set
      {
        if (value == _beepOff) return;
        _beepOff = value;
        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// Переключение состояния.
    /// </summary>
    public void SwitchSound()
    {
      // Toggles beeping by hand without touching DisabledByUser; while muted, BeepControl returns
      // early, so no beep sounds either way.
      BeepControlEnabled = !BeepControlEnabled;
    }

    /// <summary>
    /// Beeps once per sample while the rating is neither Nrm nor U and beeping is enabled. A change
    /// of rating turns beeping back on, so the user hears the next change after switching it off.
    /// Example: previous Wrn and new Err sets BeepControlEnabled true and beeps; a following Err
    /// sample beeps again unless beeping was switched off meanwhile.
    /// </summary>
    private void BeepControl(ComplexStatus complexStatus)
    {
      // While muted, the method returns before storing the sample, so the first sample after the
      // mute is compared with the last one seen before it.
      if (_disabledByUser)
        return;
      // The first sample only seeds _prevState and never beeps, even if its rating is abnormal.
      if (_prevState == null)
      {
        _prevState = complexStatus;
        return;
      }
      var rating    = _prevState.Rating;
      var newRating = complexStatus.Rating;
      if (newRating != rating)
      {
        BeepControlEnabled = true;
      }
      if ((newRating != RatingEnum.Nrm) && (newRating != RatingEnum.U) && (BeepControlEnabled))
      {
        Console.Beep();
      }
      _prevState = complexStatus;
    }

    /// <summary>
    /// A failure or end of either stream sets every row, Connection included, to Unknown.
    /// </summary>
    public void OnError(Exception error)
    {
      _groupValue.SetToUnknown();
    }

    public void OnCompleted()
    {
      _groupValue.SetToUnknown();
    }

    protected override void OnDeactivate(bool close)
    {
      // Only a real close clears the rows and disposes the mute timers; a plain deactivation
      // leaves them running.
      if (close)
      {
        _groupValue.SetToUnknown();
        Dispose();
      }
      base.OnDeactivate(close);
    }

    /// <summary>
    /// Disposing the subscriptions cancels pending timer callbacks; DisabledByUser and TimeLeft
    /// keep their last values.
    /// </summary>
    private void Dispose()
    {
      _disabledTimeSubscribe?.Dispose();
      _updateTimer?.Dispose();
    }

    /// <summary>
    /// Reads the kit count from the card; for two kits, the Kit1 and Kit2 rows start as Unknown
    /// until the first sample.
    /// </summary>
    public void Init(Card card)
    {
      IsOneKit = card.Kits == EReserveCapsEnum.Single;
      if (!IsOneKit)
      {
        _groupValue[RS.ComplexStatus_Kit1].Set(StateEnum.Unknown);
        _groupValue[RS.ComplexStatus_Kit2].Set(StateEnum.Unknown);
      }
    }
  }
}
