/*
 * Holds an editable date range and copies it onto a trace query's time bounds when asked to
 * customize the query. Each import gets its own instance, and incoming trace messages are ignored.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using TELSAVEL.DM.DMS;

namespace ElbeBex.DmRcu
{
  [Export(typeof (IRequestCustomizer))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class DateTimeCustomizerViewModel : Screen, IRequestCustomizer
  {
    /// <summary>
    /// Defaults to three months before the moment the instance is created. Both bounds are captured
    /// once, at construction, and are not moved forward afterward.
    /// </summary>
    DateTime _dateFrom = DateTime.Now.AddMonths(-3);
    DateTime _dateTo = DateTime.Now;

    public DateTimeCustomizerViewModel()
    {
      DisplayName = "Дата";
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

    public void OnMessage(TraceEventViewModel info)
    {
    }

    public void Customize(TraceQuery query)
    {
      // Both bounds are copied unchanged, with their time of day. The date filter instead
      // stretches its upper bound to the end of the day.
      query.TimeMin = DateFrom;
      query.TimeMax = DateTo;
    }
  }
}
