/*
 * Shows one power-supply rail as formatted voltage and current text plus an alarm state. Each
 * property raises change notification only when its value actually changes. The constructor sets
 * placeholders so the view has text before the first reading arrives, and SetValue and SetState
 * are then called separately on every telemetry update.
 */
using System;
using System.Globalization;
using Caliburn.Micro;
using JetBrains.Annotations;

namespace ElbeBex.Rdf {
  public class PowerSupplyViewModel : Screen {
    private string _textValueI;
    private string _textValueU;
    private RdfStateEnum _state;

    public PowerSupplyViewModel() {
      SetToUnknown();
    }

    /// <summary>
    /// Voltage keeps one decimal and current none, with a dot separator whatever the UI culture, so
    /// u = 12.345 and i = 123.6 show as "12.3" and "124".
    /// </summary>
    public void SetValue(double u, double i) {
      TextValueU = u.ToString("F1", CultureInfo.InvariantCulture);
      TextValueI = i.ToString("F0", CultureInfo.InvariantCulture);
    }

    public void SetState(RdfAlarmStateEnum state) {
      switch (state) {
        case RdfAlarmStateEnum.Normal:
          State =RdfStateEnum.Normal;
          break;
        case RdfAlarmStateEnum.Warning:
          State = RdfStateEnum.Warning;
          break;
        case RdfAlarmStateEnum.Error:
          State =  RdfStateEnum.Error;
          break;
        // Any other alarm value throws and leaves State unchanged.
        default:
          throw new ArgumentOutOfRangeException("state");
      }
    }

    public RdfStateEnum State {
      get { return _state; }
      set {
        if (value == _state) {
          return;
        }
        _state = value;
        NotifyOfPropertyChange(()=>State);
      }
    }

    public string TextValueI {
      get { return _textValueI; }
      set {
        if (value == _textValueI) {
          return;
        }
        _textValueI = value;
        NotifyOfPropertyChange(() => TextValueI);
      }
    }

    public string TextValueU {
      get { return _textValueU; }
      set {
        if (value == _textValueU) {
          return;
        }
        _textValueU = value;
        NotifyOfPropertyChange(() => TextValueU);
      }
    }

    public void SetToUnknown() {
      State = RdfStateEnum.Unknown;
      TextValueI = "--.-";
      TextValueU = "--.-";
    }
  }
}
