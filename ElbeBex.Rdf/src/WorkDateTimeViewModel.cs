/*
 * Shows the device operating time as separate day, hour and minute texts plus a total in hours.
 * Every field shows "--" until the first reading and again after a failed one.
 */
using System;
using Caliburn.Micro;

namespace ElbeBex.Rdf {
  public class WorkDateTimeViewModel : Screen {
    
   

    private string _days;
    private string _hours;
    private string _minutes;
    private string _totalHours;

    public WorkDateTimeViewModel() {
      SetToUnknown();
    }

    public string Days {
      get { return _days; }
      set {
        if (value == _days) {
          return;
        }
        _days = value;
        NotifyOfPropertyChange(() => Days);
      }
    }

    public string Hours {
      get { return _hours; }
      set {
        if (value == _hours) {
          return;
        }
        _hours = value;
        NotifyOfPropertyChange(() => Hours);
      }
    }

    public string Minutes {
      get { return _minutes; }
      set {
        if (value == _minutes) {
          return;
        }
        _minutes = value;
        NotifyOfPropertyChange(() => Minutes);
      }
    }

    public string TotalHours {
      get { return _totalHours; }
      set {
        if (value == _totalHours) {
          return;
        }
        _totalHours = value;
        NotifyOfPropertyChange(() => TotalHours);
      }
    }

    public void SetToUnknown() {
      Days = "--";
      Hours = "--";
      Minutes = "--";
      TotalHours = "--";
    }

    /// <summary>
    /// Hours and Minutes are the remainders within a day and within an hour, while TotalHours
    /// covers the whole span and is rounded; 2 days 5 h 40 min gives "2", "5", "40" and "54". The
    /// N0 format uses the current culture, so large totals get group separators, for example
    /// "1,500" in an English culture.
    /// </summary>
    public void SetValue(TimeSpan workTime) {
      Days = workTime.Days.ToString("N0");
      Hours = workTime.Hours.ToString("N0");
      Minutes = workTime.Minutes.ToString("N0");
      TotalHours = workTime.TotalHours.ToString("N0");
    }
  }
}
