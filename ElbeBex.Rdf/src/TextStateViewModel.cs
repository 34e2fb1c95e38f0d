/*
 * Shows one monitored condition as a label and an RdfStateEnum. Each of the three alarm levels
 * maps to its own fixed label and matching state, and an unknown label and state are used when no
 * reading is available.
 */
using System;
using Caliburn.Micro;

namespace ElbeBex.Rdf {
  public class TextStateViewModel : Screen {
   

    private string _valueText;
    private RdfStateEnum _state;

    public string ValueText {
      get { return _valueText; }
      set {
        if (value == _valueText) {
          return;
        }
        _valueText = value;
        NotifyOfPropertyChange(() => ValueText);
      }
    }

    public RdfStateEnum State {
      get { return _state; }
      set {
        if (value == _state) {
          return;
        }
        _state = value;
        NotifyOfPropertyChange(() => State);
      }
    }

    public void SetToUnknown() {
      ValueText = "Неизвестно";
      State = RdfStateEnum.Unknown;
    }

    public void SetState(RdfAlarmStateEnum fram) {
      switch (fram) {
        case RdfAlarmStateEnum.Normal:
          ValueText = "Норма";
          State= RdfStateEnum.Normal;
          break;
        case RdfAlarmStateEnum.Warning:
          ValueText = "Ухудшение";
          State = RdfStateEnum.Warning;
          break;
        case RdfAlarmStateEnum.Error:
          ValueText = "Авария";
          State = RdfStateEnum.Error;
          break;
        // Any other value throws and leaves the previous label and state in place.
        default:
          throw new ArgumentOutOfRangeException("fram");
      }
    }
  }
}
