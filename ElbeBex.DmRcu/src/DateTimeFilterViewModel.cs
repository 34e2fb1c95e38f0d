/*
 * Filters trace events already in memory to those created within an editable date range; each
 * import gets its own instance. The returned predicate captures the view model itself, so it reads
 * DateFrom and DateTo each time it runs, not when it is generated.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using TELSAVEL.DM.DMS;

namespace ElbeBex.DmRcu
{
  [Export(typeof (IFilter))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class DateTimeFilterViewModel : Screen, IFilter
  {
    DateTime _dateFrom = DateTime.Now.AddMonths(-3);
    DateTime _dateTo = DateTime.Now;

    public DateTimeFilterViewModel()
    {
      DisplayName = "Дата";
    }

    public void OnMessage(TraceEventViewModel info)
    {
    }

    public DateTime DateFrom
    {
      get { return _dateFrom; }
      set
      {
        if (value.Equals(_dateFrom)) return;
        _dateFrom = value;
        NotifyOfPropertyChange(() => DateFrom);
      }
    }

    public DateTime DateTo
    {
      get { return _dateTo; }
      set
      {
        if (value.Equals(_dateTo)) return;
        _dateTo = value;
        NotifyOfPropertyChange(() => DateTo);
      }
    }

    public Func<TraceEventViewModel, bool> GenerateFilter()
    {
      // Both bounds are inclusive. The upper bound is pushed forward by 23:59:59, so a DateTo at
      // 00:00 admits events up to 23:59:59 of that day. A DateTo that already carries a time of
      // day, such as 12:00, reaches 11:59:59 of the next day.
      return a => a.Created <= DateTo.AddHours(23).AddMinutes(59).AddSeconds(59) && a.Created >= DateFrom;
    }
  }
}
