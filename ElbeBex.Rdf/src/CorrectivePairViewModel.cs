/*
 * Pairs a real and a measured angle for one calibration point. Both angles are created with this
 * row as their event parent, so their edit events pass through the row's broker, which SetParent
 * points at the table and at the two angles.
 */
using Caliburn.Micro;
using Net.Services.Rdf;
using ElbeBex.View;

namespace ElbeBex.Rdf
{
    public class CorrectivePairViewModel : PropertyChangedBase, IEventable
    {
        private AngleValueViewModel _real;
        private AngleValueViewModel _measure;

        /// <summary>
        /// Leaves the parent null; the table's collection handler calls SetParent when such a row
        /// is added.
        /// </summary>
        public CorrectivePairViewModel() : this(null, null)
        {
        }

        /// <summary>
        /// A null point gives both angles the value 0.
        /// </summary>
        public CorrectivePairViewModel(IEventable parent, CalibrationPoint point = null)
        {
            if (point != null)
            {
                Real = new AngleValueViewModel(this, point.Real);
                Measure = new AngleValueViewModel(this, point.Measure);
            }
            else
            {
                Real = new AngleValueViewModel(this);
                Measure = new AngleValueViewModel(this);
            }
            SetParent(parent);
        }

        public void SetParent(IEventable parent)
        {
            // Replaces the broker, so the row's events go to the new parent from then on.
            Broker = new DefaultEventBroker(() => parent, () => new[] { Real, Measure });
        }

        public AngleValueViewModel Real
        {
            get { return _real; }
            set
            {
                if (Equals(value, _real)) return;
                _real = value;
                NotifyOfPropertyChange(() => Real);
            }
        }

        public AngleValueViewModel Measure
        {
            get { return _measure; }
            set
            {
                if (Equals(value, _measure)) return;
                _measure = value;
                NotifyOfPropertyChange(() => Measure);
            }
        }

        public CalibrationPoint Point
        {
            get
            {
                // Built from the stored numbers, so text that failed validation is not included.
                return new CalibrationPoint
                {
                    Measure = Measure.GetAngleValue(),
                    Real = Real.GetAngleValue()
                };
            }

        }


        public IEventBroker Broker { get; private set; }

    }
}
