/*
 * Polls the device telemetry every two seconds and spreads each reading over six power-rail
 * panels, an operating-time panel and four text status panels, all activated as children of this
 * conductor. A poll runs only while the screen is active and not disposed, and only when no
 * earlier read is still pending. A failed read, including an unknown alarm value thrown while a
 * reading is applied, sets HasErrors and resets every panel to its unknown placeholder; the next
 * successful read clears HasErrors. Closing the screen disposes it, which stops the timer.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;

namespace ElbeBex.Rdf {
  public class TelemetryViewModel : Conductor<IScreen>.Collection.AllActive, IDisposable {
    [CanBeNull]
    private readonly IRdfDriver _rdf;
    private readonly IDisposable _timer;
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private bool _hasErrors;

    public TelemetryViewModel(IRdfDriver rdf) {
      if (rdf == null) {
        throw new ArgumentNullException("rdf");
      }
      _rdf = rdf;
      // The first poll comes about 10 ms after construction and later ones every two seconds; a
      // tick that arrives while a read is still in flight is filtered out rather than queued.
      _timer = Observable.Timer(TimeSpan.FromMilliseconds(10), TimeSpan.FromSeconds(2))
        .Where(_ => !IsDisposed)
        .Where(_ => IsActive)
        .Where(_ => _notBusyNow)
        .Subscribe(_ => UpdateValuesTick());

      // Each property is assigned inside its ActivateItem call, so SetState can reach every panel
      // by name and SetAllStateToUnknown can find the power panels among Items.
      ActivateItem(Power12 = new PowerSupplyViewModel() { DisplayName = "Источник 1.2 В" });
      ActivateItem(Power19 = new PowerSupplyViewModel() { DisplayName = "Источник 1.9 В" });
      ActivateItem(Power25 = new PowerSupplyViewModel() { DisplayName = "Источник 2.5 В" });
      ActivateItem(Power33 = new PowerSupplyViewModel() { DisplayName = "Источник 3.3 В" });
      ActivateItem(Power5 = new PowerSupplyViewModel() { DisplayName = "Источник 5 В" });
      ActivateItem(Power24 = new PowerSupplyViewModel() { DisplayName = "Источник 24 В" });
      ActivateItem(WorkDateTime = new WorkDateTimeViewModel());
      ActivateItem(FramState = new TextStateViewModel() { DisplayName = "Состояние FRAM" });
      ActivateItem(ExRamState = new TextStateViewModel() { DisplayName = "Состояние EXRAM" });
      ActivateItem(Temperature = new TextStateViewModel() { DisplayName = "Температура" });
      ActivateItem(BatteryState = new TextStateViewModel() { DisplayName = "Сеть" });

      IsVisible = true;
    }

    private bool _isVisible;
    private bool _notBusyNow = true;

    public bool IsVisible {
      get { return _isVisible; }
      set {
        if (value == _isVisible) {
          return;
        }
        _isVisible = value;
        NotifyOfPropertyChange(() => IsVisible);
      }
    }

    [NotNull]
    public PowerSupplyViewModel Power19 { get; set; }
    [NotNull]
    public PowerSupplyViewModel Power24 { get; set; }
    [NotNull]
    public PowerSupplyViewModel Power5 { get; set; }
    [NotNull]
    public PowerSupplyViewModel Power33 { get; set; }
    [NotNull]
    public PowerSupplyViewModel Power25 { get; set; }
    [NotNull]
    public PowerSupplyViewModel Power12 { get; set; }
    [NotNull]
    public WorkDateTimeViewModel WorkDateTime { get; set; }
    [NotNull]
    public TextStateViewModel FramState { get; set; }
    [NotNull]
    public TextStateViewModel ExRamState { get; set; }
    [NotNull]
    public TextStateViewModel Temperature { get; set; }
    [NotNull]
    public TextStateViewModel BatteryState { get; set; }

    public bool HasErrors {
      get { return _hasErrors; }
      set {
        if (value.Equals(_hasErrors)) {
          return;
        }
        _hasErrors = value;
        NotifyOfPropertyChange(() => HasErrors);
      }
    }

    public bool IsDisposed { get; set; }

    public void Dispose() {
      if (_timer != null) {
        _timer.Dispose();
      }
      IsDisposed = true;
    }

    /// <summary>
    /// Because the method is async void and nothing awaits it, exceptions from the read or from
    /// applying it must be caught here. _notBusyNow is cleared before the read and restored in
    /// finally, so it returns to true on success, on failure and on the early return alike.
    /// </summary>
    private async void UpdateValuesTick() {
      try {
        _notBusyNow = false;
        if (_rdf == null) {
          return;
        }
        var data = await _rdf.ReadTelemetry();
        SetState(data);
        HasErrors = false;
      }
      catch (Exception e) {
        // The error is logged only when the state changes from healthy to failing, so a device
        // that stays unreachable produces one log entry rather than one every two seconds.
        if (!HasErrors) {
          _logger.Error(e, string.Format("Ошибка запроса телеметрии RDF {0}", _rdf));
        }
        HasErrors = true;
        SetAllStateToUnknown();
      }
      finally {
        _notBusyNow = true;
      }
    }

    private void SetState([NotNull] RdfTelemetry data) {
      Power12.SetValue(data.Measurement.Voltage12VD, data.Measurement.Current12V);
      Power12.SetState(data.AlarmState.Voltage12V);

      Power19.SetValue(data.Measurement.Voltage19VD, data.Measurement.Current19V);
      Power19.SetState(data.AlarmState.Voltage19V);

      Power25.SetValue(data.Measurement.Voltage25V, data.Measurement.Current25V);
      Power25.SetState(data.AlarmState.Voltage25V);

      Power33.SetValue(data.Measurement.Voltage33VD, data.Measurement.Current33V);
      Power33.SetState(data.AlarmState.Voltage33V);

      Power5.SetValue(data.Measurement.Voltage5VA, data.Measurement.Current5V);
      Power5.SetState(data.AlarmState.Voltage5VA);

      Power24.SetValue(data.Measurement.Voltage24V, data.Measurement.Current24V);
      Power24.SetState(data.AlarmState.Voltage24V);

      WorkDateTime.SetValue(data.WorkTime);

      // SetState writes a generic label, and the measured temperature then replaces it, so these
      // two lines must stay in this order; the temperature is formatted in the current culture,
      // unlike the voltages.
      Temperature.SetState(data.AlarmState.Temperature);
      Temperature.ValueText = data.Measurement.Temperature.ToString("F1");

      FramState.SetState(data.AlarmState.Fram);
      ExRamState.SetState(data.AlarmState.ExtRam);
      // As with temperature, the generic label is set first and the switch then overwrites it with
      // battery-specific text; an unknown value has already thrown inside SetState before the
      // switch is reached.
      BatteryState.SetState(data.AlarmState.Battery);
      switch (data.AlarmState.Battery) {
        case RdfAlarmStateEnum.Normal:
          BatteryState.ValueText = "Норма";
          break;
        case RdfAlarmStateEnum.Warning:
          BatteryState.ValueText = "Нет сети";
          break;
        case RdfAlarmStateEnum.Error:
          BatteryState.ValueText = "Нет АКБ";
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private void SetAllStateToUnknown() {
      foreach (var powerSupplyViewModel in Items.Where(d => d is PowerSupplyViewModel).Cast<PowerSupplyViewModel>()) {
        powerSupplyViewModel.SetToUnknown();
      }

      WorkDateTime.SetToUnknown();
      Temperature.SetToUnknown();
      FramState.SetToUnknown();
      ExRamState.SetToUnknown();
      BatteryState.SetToUnknown();
    }

    protected override void OnDeactivate(bool close) {
      if (close) {
        Dispose();
      }
      base.OnDeactivate(close);
    }
  }
}
