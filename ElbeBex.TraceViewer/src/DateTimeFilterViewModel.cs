/*
 * Date-range filter exported as an IFilter, showing events whose Created time lies between
 * DateFrom and the end of the DateTo day. It collects nothing from incoming messages, and its two
 * bound dates raise change notifications only when they actually change.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;

namespace ElbeBex.TraceViewer
{
    [Export(typeof(IFilter))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class DateTimeFilterViewModel : Screen, IHaveDisplayName, IFilter
    {
        public DateTimeFilterViewModel()
        {
            DisplayName = Properties.Resources.GridViewColumn_Date_Header;
        }

        /// <summary>
        /// By default the range starts three months before the moment this instance is created and
        /// ends at that moment.
        /// </summary>
        private DateTime _dateFrom = DateTime.Now.AddMonths(-3);
        private DateTime _dateTo = DateTime.Now;

        #region IFilter Members

        /// <summary>
        /// Nothing to collect, because the range comes only from the bound dates.
        /// </summary>
        public void OnMessage(TraceEventViewModel info)
        {
        }

        #endregion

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
            // The upper bound is DateTo plus 23:59:59, so DateTo picked as 5 May 00:00 admits
            // events up to 5 May 23:59:59, while DateFrom is compared as is and is inclusive.
            return o => (o.Created <= DateTo.AddHours(23).AddMinutes(59).AddSeconds(59)) && (o.Created >= DateFrom);
        }
    }
}
