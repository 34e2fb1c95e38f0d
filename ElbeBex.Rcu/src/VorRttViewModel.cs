/*
 * Shows live VOR transmitter telemetry and lets the operator edit alarm limits. VorRtt observes
 * four streams. Modulator and amplifier readings land in nullable properties. Monitor readings and
 * channel limits go to five LimitValueViewModel gauges. NoData, HasError and CanEdit are status
 * flags that the telemetry streams share. VorRttViewModel, a Caliburn screen, holds one VorRtt in
 * Value and an IVorDriver. Its Edit methods read the limit set from the driver, take one channel's
 * new limits from a dialog, push the changed set into Value and write it back.
 */
using System;
using System.Reactive.Linq;
using Caliburn.Micro;
using ElbeBex.Core.Common;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Rcu
{
    /// <summary>
    /// Each of the five gauges combines two streams: OnNext(VorMonDevRtt) feeds it the measured
    /// value and OnNext(VorChLimit) feeds it the limits, so a gauge can hold a reading from one
    /// moment and limits from another.
    /// </summary>
    public class VorRtt : PropertyChangedBase, IObserver<VorModRtt>, IObserver<VorAmpRtt>, IObserver<VorMonDevRtt>, IObserver<VorChLimit>

    {
        public VorRtt()
        {
            // The composite format "{0,2:N1}" right-aligns to a width of at least 2 and shows one
            // decimal with group separators, so 30 becomes "30.0 %" and 1234.56 becomes "1,234.6
            // %" under an invariant-style culture.
            Kam9960 = new LimitValueViewModel()
            {
                DisplayName = "Глубина модуляции 9960 Гц",
                LimitFormatString="{0,2:N1} %",
                ValueFormatString = "{0,2:N1} %",
            };
            Kam30 = new LimitValueViewModel()
            {
                DisplayName = "Глубина модуляции 30 Гц",
                LimitFormatString = "{0,2:N1} %",
                ValueFormatString = "{0,2:N1} %",
            };

            Kchm = new LimitValueViewModel()
            {
                DisplayName = "Индекс модуляции",
                LimitFormatString = "{0,2:N1}",
                ValueFormatString = "{0,2:N1}",
            };

            Azimuth = new LimitValueViewModel()
            {
                DisplayName = "Азимут",
                LimitFormatString = "{0,2:N1} °",
                ValueFormatString = "{0,2:N1} °",
            };

            MagCarrDb = new LimitValueViewModel()
            {
                DisplayName = "Уровень несущей",
                LimitFormatString = "{0,2:N1} дБм",
                ValueFormatString = "{0,2:N1} дБм",
            };

            // _hasError already starts false, so this assignment hits the equality guard and never
            // runs the line that sets CanEdit. That is why CanEdit must be set to true explicitly
            // on the next line.
            HasError = false;
            CanEdit = true;
        }

        /// <summary>
        /// The gauges are created once in the constructor and cannot be replaced from outside, so
        /// the OnNext handlers can forward to them without null checks.
        /// </summary>
        public LimitValueViewModel Kam9960 { get; private set; }

        public LimitValueViewModel Kam30 { get; private set; }

        public LimitValueViewModel Kchm { get; private set; }

        public LimitValueViewModel Azimuth { get; private set; }

        public LimitValueViewModel MagCarrDb { get; private set; }

        private double? _vorAmpT;

        public double? VorAmpT
        {
            get { return _vorAmpT; }
            set
            {
                // Nullable Equals treats two nulls as equal, and for doubles NaN equals NaN, so
                // clearing an already-null value or repeating NaN raises no change notification.
                // Every setter below uses this same guard.
                if (value.Equals(_vorAmpT)) return;
                _vorAmpT = value;
                NotifyOfPropertyChange(()=> VorAmpT);
            }
        }

        private double? _vorModT;

        public double? VorModT
        {
            get { return _vorModT; }
            set
            {
                if (value.Equals(_vorModT)) return;
                _vorModT = value;
                NotifyOfPropertyChange(()=> VorModT);
            }
        }

        private double? _fmCsb;

        public double? FmCSB
        {
            get { return _fmCsb; }
            set
            {
                if (value.Equals(_fmCsb)) return;
                _fmCsb = value;
                NotifyOfPropertyChange(()=> FmCSB);
            }
        }

        private double? _amCsb;

        public double? AmCSB
        {
            get { return _amCsb; }
            set
            {
                if (value.Equals(_amCsb)) return;
                _amCsb = value;
                NotifyOfPropertyChange(()=> AmCSB);
            }
        }

        private double? _carrierPhaseOffset2;

        public double? CarrierPhaseOffset2
        {
            get { return _carrierPhaseOffset2; }
            set
            {
                if (value.Equals(_carrierPhaseOffset2)) return;
                _carrierPhaseOffset2 = value;
                NotifyOfPropertyChange(()=> CarrierPhaseOffset2);
            }
        }


        private double? _carrierPhaseOffset1;

        public double? CarrierPhaseOffset1
        {
            get { return _carrierPhaseOffset1; }
            set
            {
                if (value.Equals(_carrierPhaseOffset1)) return;
                _carrierPhaseOffset1 = value;
                NotifyOfPropertyChange(()=> CarrierPhaseOffset1); 
            }
        }


        private double? _poutCsb;

        public double? PoutCSB
        {
            get { return _poutCsb; }
            set
            {
                if (value.Equals(_poutCsb)) return;
                _poutCsb = value;
                NotifyOfPropertyChange(() => PoutCSB);
            }
        }

        private double? _poutSb2;

        public double? PoutSB2
        {
            get { return _poutSb2; }
            set
            {
                if (value.Equals(_poutSb2)) return;
                _poutSb2 = value;
                NotifyOfPropertyChange(()=> PoutSB2); 
            }
        }

        private double? _poutSb1;

        public double? PoutSB1
        {
            get { return _poutSb1; }
            set
            {
                if (value.Equals(_poutSb1)) return;
                _poutSb1 = value;
                NotifyOfPropertyChange(()=> PoutSB1);
            }
        }

        public void OnNext(VorModRtt value)
        {
            // A null modulator record marks the data as missing and clears every modulator field
            // to null, so the view shows no stale readings. Setting HasError to false also
            // re-enables CanEdit if an earlier OnError had disabled it.
            if (value == null)
            {
                NoData = true;
                HasError = false;
                PoutSB1 = null;
                PoutSB2 = null;
                PoutCSB = null;
                CarrierPhaseOffset1 = null;
                CarrierPhaseOffset2 = null;
                AmCSB = null;
                FmCSB = null;
                VorModT = null;
                VorModUInput = null;
                VorModU11V = null;
                VorModU5V = null;
                return;
            }

            // Each field is copied as-is. A reading identical to the previous one raises no
            // notification, because of the setter guards.
            PoutSB1 = value.PoutSB1;
            PoutSB2 = value.PoutSB2;
            PoutCSB = value.PoutCSB;
            CarrierPhaseOffset1 = value.CarrierPhaseOffset1;
            CarrierPhaseOffset2 = value.CarrierPhaseOffset2;
            AmCSB = value.AmCSB;
            FmCSB = value.FmCSB;
            VorModT = value.T;
            VorModUInput = value.Uinput;
            VorModU11V = value.U11V;
            VorModU5V = value.U5V;
            // NoData is reset here, so the flag clears once data returns.
            NoData = false;
            HasError = false;
        }

        private bool _hasError;

        /// <summary>
        /// The editable state follows the error state: an error disables editing and clearing the
        /// error re-enables it. CanEdit is notified before HasError.
        /// </summary>
        public bool HasError
        {
            get { return _hasError; }
            set
            {
                if (value.Equals(_hasError)) return;
                _hasError = value;
                CanEdit = !value;
                NotifyOfPropertyChange(()=>HasError);
            }
        }

        private bool _canEdit;

        public bool CanEdit
        {
            get { return _canEdit; }
            set
            {
                if (value.Equals(_canEdit)) return;
                _canEdit = value;
                NotifyOfPropertyChange(()=> CanEdit);
            }
        }

        private double? _vorAmpAdc48V;

        public double? VorAmpAdc48V
        {
            get { return _vorAmpAdc48V; }
            set
            {
                if (value.Equals(_vorAmpAdc48V)) return;
                _vorAmpAdc48V = value;
                NotifyOfPropertyChange(()=> VorAmpAdc48V);
            }
        }

        private double? _vorAmpAdc12V;

        public double? VorAmpAdc12V
        {
            get { return _vorAmpAdc12V; }
            set
            {
                if (value.Equals(_vorAmpAdc12V)) return;
                _vorAmpAdc12V = value;
                NotifyOfPropertyChange(()=> VorAmpAdc12V);
            }
        }

        private double? _vorAmpAdc5V;

        public double? VorAmpAdc5V
        {
            get { return _vorAmpAdc5V; }
            set
            {
                if (value.Equals(_vorAmpAdc5V)) return;
                _vorAmpAdc5V = value;
                NotifyOfPropertyChange(()=> VorAmpAdc5V);
            }
        }

        private double? _vorAmpAdc3_3V;

        public double? VorAmpAdc3_3V
        {
            get { return _vorAmpAdc3_3V; }
            set
            {
                if (value.Equals(_vorAmpAdc3_3V)) return;
                _vorAmpAdc3_3V = value;
                NotifyOfPropertyChange(()=> VorAmpAdc3_3V);
            }
        }

        private double? _vorAmpAdc1_9V;

        public double? VorAmpAdc1_9V
        {
            get { return _vorAmpAdc1_9V; }
            set
            {
                if (value.Equals(_vorAmpAdc1_9V)) return;
                _vorAmpAdc1_9V = value;
                NotifyOfPropertyChange(()=> VorAmpAdc1_9V);
            }
        }

        public void OnNext(VorAmpRtt value)
        {
            // A null amplifier record clears only the six amplifier fields. The modulator fields
            // and the gauges keep whatever they last held.
            if (value == null)
            {
                NoData = true;
                HasError = false;
                VorAmpT = null;
                VorAmpAdc48V = null;
                VorAmpAdc12V = null;
                VorAmpAdc5V = null;
                VorAmpAdc3_3V = null;
                VorAmpAdc1_9V = null;
                return;
            }
            // The amplifier's Temperature maps to VorAmpT, which is the amplifier counterpart of
            // VorModT.
            VorAmpT = value.Temperature;
            VorAmpAdc48V = value.Adc48V;
            VorAmpAdc12V = value.Adc12V;
            VorAmpAdc5V = value.Adc5V;
            VorAmpAdc3_3V = value.Adc3_3V;
            VorAmpAdc1_9V = value.Adc1_9V;
            NoData = false;
            HasError = false;
        }

        private bool _noData;

        /// <summary>
        /// NoData is one flag shared by three streams, so the last update wins. Example: a null
        /// amplifier record sets it to true, and a later valid modulator record sets it back to
        /// false even though amplifier data is still missing.
        /// </summary>
        public bool NoData
        {
            get { return _noData; }
            set
            {
                if (value.Equals(_noData)) return;
                _noData = value;
                NotifyOfPropertyChange(()=> NoData);
            }
        }

        public void OnNext(VorMonDevRtt value)
        {
            // Unlike the other null cases, this one leaves the five gauges holding their last
            // measured values and only raises NoData.
            if (value == null)
            {
                NoData = true;
                HasError = false;
                return;
            }
            // Each gauge receives only its own channel's measurement. The status flags are reset
            // after all five gauges have been updated.
            Kam9960.OnNext(value.Kam9960);
            Kam30.OnNext(value.Kam30);
            Kchm.OnNext(value.Kchm);
            Azimuth.OnNext(value.Azimuth);
            MagCarrDb.OnNext(value.MagCarrDb);
            NoData = false;
            HasError = false;
        }

        /// <summary>
        /// Limit updates touch neither NoData nor HasError. Each channel's BoundValue is copied
        /// into a new RttLimits in the order Min, Avg, Max. VorRttViewModel.Edit also calls this to
        /// show freshly edited limits.
        /// </summary>
        public void OnNext(VorChLimit value)
        {
            Kam9960.OnNext(new RttLimits(value.Kam9960.Min, value.Kam9960.Avg, value.Kam9960.Max));
            Kam30.OnNext(new RttLimits(value.Kam30.Min, value.Kam30.Avg, value.Kam30.Max));
            Kchm.OnNext(new RttLimits(value.Kchm.Min, value.Kchm.Avg, value.Kchm.Max));
            Azimuth.OnNext(new RttLimits(value.Azimuth.Min, value.Azimuth.Avg, value.Azimuth.Max));
            MagCarrDb.OnNext(new RttLimits(value.MagCarrDb.Min, value.MagCarrDb.Avg, value.MagCarrDb.Max));
        }

        /// <summary>
        /// These are the backing fields for the three modulator voltages. _vorModU5V1 backs
        /// VorModU5V.
        /// </summary>
        private double? _vorModUInput, _vorModU11V, _vorModU5V1;

        public double? VorModUInput
        {
            get { return _vorModUInput; }
            set
            {
                if (value.Equals(_vorModUInput)) return;
                _vorModUInput = value;
                NotifyOfPropertyChange(()=> VorModUInput);
            }
        }

        public double? VorModU11V
        {
            get { return _vorModU11V; }
            set
            {
                if (value.Equals(_vorModU11V)) return;
                _vorModU11V = value;
                NotifyOfPropertyChange(()=> VorModU11V);
            }
        }

        public double? VorModU5V
        {
            get { return _vorModU5V1; }
            set
            {
                if (value.Equals(_vorModU5V1)) return;
                _vorModU5V1 = value;
                NotifyOfPropertyChange(()=> VorModU5V);
            }
        }

        /// <summary>
        /// An error only raises HasError, and through it clears CanEdit. All readings stay visible,
        /// and the next data or null record on any of the three telemetry streams clears the flag
        /// again.
        /// </summary>
        public void OnError(Exception error)
        {
            HasError = true;
        }

        /// <summary>
        /// Completion of any observed stream leaves all values and flags as they are.
        /// </summary>
        public void OnCompleted()
        {
        }
    }

    public class VorRttViewModel : Screen
    {
        private readonly IVorDriver _vor;

        /// <summary>
        /// These status fields belong to the screen and are separate from Value.HasError. In this
        /// code they are set only when Edit fails.
        /// </summary>
        private bool _hasError;
        private string _error;
        private bool _powerOff;

        public VorRttViewModel(IVorDriver vor)
        {
            _vor = vor;
            HasError = false;
            DisplayName = "Сигнал";
            // NeedUpdateBounds starts true and is set true again after each successful write. The
            // code here never sets it to false.
            NeedUpdateBounds = true;
        }

        /// <summary>
        /// Value starts as a new VorRtt, so Edit can call Value.OnNext without a null check unless
        /// null is assigned through the setter.
        /// </summary>
        private VorRtt _value = new VorRtt();

        public VorRtt Value
        {
            get { return _value; }
            set
            {
                // object.Equals compares the two instances, so assigning the same VorRtt again
                // raises no notification.
                if (Equals(value, _value)) return;
                _value = value;
                NotifyOfPropertyChange(()=>Value);
            }
        }

        public string Error
        {
            get { return _error; }
            set
            {
                if (value == _error) return;
                _error = value;
                NotifyOfPropertyChange(()=>Error);
            }
        }

        public bool HasError
        {
            get { return _hasError; }
            set
            {
                if (value.Equals(_hasError)) return;
                _hasError = value;
                NotifyOfPropertyChange(()=>HasError);
            }
        }

        public bool PowerOff
        {
            get { return _powerOff; }
            set
            {
                if (value.Equals(_powerOff)) return;
                _powerOff = value;
                NotifyOfPropertyChange(()=> PowerOff);
            }
        }

        /// <summary>
        /// This is a plain auto-property, so changing it raises no property-change notification.
        /// </summary>
        public bool NeedUpdateBounds { get; set; }

        /// <summary>
        /// Each Edit method passes a getter and setter pair for one channel of VorChLimit. The
        /// shared Edit logic then works on that channel only.
        /// </summary>
        public void EditKam9960()
        {
            Edit(s => s.Kam9960, (src, val) => src.Kam9960 = val);
        }

        public void EditKam30()
        {
            Edit(s => s.Kam30, (src, val) => src.Kam30 = val);
        }

        public void EditKchm()
        {
            Edit(s => s.Kchm, (src, val) => src.Kchm = val);
        }

        public void EditAzimuth()
        {
            Edit(s => s.Azimuth, (src, val) => src.Azimuth = val);
        }

        public void EditMagCarrDb()
        {
            Edit(s => s.MagCarrDb, (src, val) => src.MagCarrDb = val);
        }



        /// <summary>
        /// Reads the full limit set from the device, changes one channel and writes the whole set
        /// back, so the other channels are sent back with the values just read. A failure of
        /// ReadBounds or WriteBounds is shown in Error.
        /// </summary>
        public async void Edit(Func<VorChLimit, BoundValue> getter, Action<VorChLimit,BoundValue> setter)
        {
            try
            {
                // The limits are read fresh on every edit rather than taken from the gauges, so
                // the dialog starts from the device's current values.
                var src = await _vor.ReadBounds();
                var val = getter(src);
                // The dialog is seeded with the channel's current Min, Avg and Max. The window
                // manager is resolved from the IoC container at the moment of the call.
                var limits = IoC.Get<IWindowManager>().ShowEditLimitDialog( "Пороги", "Введите пороги", new RttLimits(val.Min, val.Avg, val.Max) );
                // A null dialog result returns before anything changes, so the device, the
                // display, NeedUpdateBounds and Error stay as they were.
                if (limits == null) return;
                // A new BoundValue is built field by field from the dialog result and stored into
                // the same VorChLimit instance that was read.
                setter(src, new BoundValue(){Avg=limits.Avg, Max=limits.Max, Min=limits.Min});
                // The edited set is pushed to the gauges before WriteBounds is awaited. If the
                // write then throws, the gauges keep showing the new limits.
                Value.OnNext(src);
                await _vor.WriteBounds(src);
                // This line is reached only when WriteBounds completes without throwing.
                NeedUpdateBounds = true;
            }
            catch (Exception ex)
            {
                // The catch covers the read, the dialog, the display update and the write. Because
                // the method is async void and returns no Task, this is the only place a failure
                // is turned into visible state.
                Error = ex.Message;
                HasError = true;
            }
        }
    }
}
