/*
 * Edits one calibration table: a frequency field plus a list of corrective-pair rows, all wired
 * into one event broker whose children are the rows and the frequency. Edits in any child bubble
 * up as TabelChangedByUserEvent, which marks the table changed, stars its title and publishes
 * TableChangedByUserEvent with its number; a TablesSavedEvent clears the mark. The _internalChange
 * flag suppresses change tracking while rows are loaded from a CalibrationTable.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using Net.Services.Rdf;
using ElbeBex.Core.Extentions;
using ElbeBex.View;

#pragma warning disable 1591

namespace ElbeBex.Rdf
{
    public class CalibrationTableViewModel : ConductorActiveWithEvents<CorrectivePairViewModel>, IEventable
    {
        private bool _hasChanges;
        private bool _internalChange;
        private FrequencyViewModel _frequency;

        public CalibrationTableViewModel(IEventable parent, int tableNumber)
        {
            // The children lambda is evaluated at each use, so rows added later and the Frequency
            // created below are included.
            Broker = new DefaultEventBroker(() => parent, () => this.Items.Concat<IEventable>(new[] { Frequency }));
            Broker.OnEvent.OfType<TabelChangedByUserEvent>().Subscribe(_ => SetHasChanges());
            Broker.OnEvent.OfType<TablesSavedEvent>().Subscribe(_ => SetHasNoChanges());
            Frequency = new FrequencyViewModel(this);
            DisplayName = Frequency.GetFrequency().ToString();
            TableNumber = tableNumber;
            // Rows added from outside, not during loading, are re-parented to this table's broker;
            // a removal marks a change, and an added row does so only if either angle has
            // non-blank text.
            Items.CollectionChanged += (sender, args) =>
            {
                if (args.Action == NotifyCollectionChangedAction.Remove && !_internalChange)
                    SetHasChanges();
                if (args.Action != NotifyCollectionChangedAction.Add)
                    return;
                if (_internalChange)
                    return;
                foreach (var item in args.NewItems)
                {
                    var corPairVmod = item as CorrectivePairViewModel;
                    if (corPairVmod != null)
                    {
                        corPairVmod.SetParent(this);
                        if (!corPairVmod.Measure.Value.IsNullOrWhiteSpace() || !corPairVmod.Real.Value.IsNullOrWhiteSpace())
                            SetHasChanges();
                    }
                }
            };
        }

        public CalibrationTableViewModel(IEventable parent, CalibrationTable table, int tableNumber)
            : this(parent, tableNumber)
        {
            if (table == null) return;
            // Setting _internalChange first keeps HasChanges false through the Frequency.Value
            // assignment, whose TabelChangedByUserEvent would otherwise mark a change, and through
            // the row additions, which the collection handler skips.
            _internalChange = true;
            Frequency.Value = table.Freq.ToString();
            DisplayName = table.Freq.ToString();
            foreach (var calibrationPoint in table.Points)
            {
                Items.Add(new CorrectivePairViewModel(this, calibrationPoint));
            }
            _internalChange = false;
        }

        public FrequencyViewModel Frequency
        {
            get { return _frequency; }
            set
            {
                if (Equals(value, _frequency)) return;
                _frequency = value;
                NotifyOfPropertyChange(() => Frequency);
            }
        }

        public IEventBroker Broker { get; private set; }

        
        private void SetHasChanges()
        {
            if (_internalChange) return;
            HasChanges = true;
            // The title becomes the frequency plus a star, e.g. 127000000*.
            DisplayName = Frequency.GetFrequency() +  (HasChanges ? "*" : "");
            Broker.Publish(new TableChangedByUserEvent(TableNumber));
        }

        private void SetHasNoChanges()
        {
            HasChanges = false;
            DisplayName = Frequency.GetFrequency().ToString();
        }

        public bool HasChanges
        {
            get { return _hasChanges; }
            set
            {
                if (value == _hasChanges) return;
                _hasChanges = value;
                NotifyOfPropertyChange(() => HasChanges);
            }
        }

        public void KeyPress(System.Windows.Input.KeyEventArgs args)
        {
            var key = args.Key;
        }

        public int TableNumber { get; set; }

        public CalibrationTable Table
        {
            get
            {
                // Builds a new snapshot from the stored numbers, with points in row order.
                return new CalibrationTable
                {
                    Freq = Frequency.GetFrequency(),
                    Points = Items.Select(d => d.Point).ToList()
                };
            }
            // Unlike the loading constructor, this leaves _internalChange false, so the frequency
            // change and the added rows pass through the change handlers.
            set
            {
                Frequency.Value = value.Freq.ToString();
                Items.Clear();
                foreach (var point in value.Points)
                {
                    Items.Add(new CorrectivePairViewModel(this, point));
                }
            }
        }
        /// <summary>
        /// Publishes ValueUpdatedEvent, on which the angle and frequency fields rebuild their text
        /// from their stored numbers.
        /// </summary>
        public void Update() 
            => Broker.Publish(new ValueUpdatedEvent());
    }
}
