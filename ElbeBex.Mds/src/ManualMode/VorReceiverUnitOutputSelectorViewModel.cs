/*
 * Shows a VOR receiver unit's output selector as two combo boxes, one for the kit and one for
 * input selection, and sends changes to the device driver. The constructor fills both boxes from
 * the bitfield key/value pairs of a locally created selector. Init must run before any write: it
 * stores the driver, turns each combo selection into a WriteRequested call, marks the model
 * initialised and sets visibility. Incoming samples replace WriteValue and refresh both boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using NLog;
using ElbeBex.Core;
using Net.Services.ASCD;
using Net.Services.Mds;

namespace ElbeBex.Mds.ManualMode
{
    public class VorReceiverUnitOutputSelectorViewModel : OutputSelectorViewModel<BVorOutputSelector>,
        IObserver<Sample<BVorOutputSelector>>
    {
        private IMds _driver;

        private readonly ComboBoxViewModel<BVorOutputSelector> _kit;
        private readonly ComboBoxViewModel<BVorOutputSelector> _inputSel;

        public VorReceiverUnitOutputSelectorViewModel(IWindowManager windowManager, iDeviceLibrary lib)
            : base(windowManager)
        {
            DisplayName = "БРП VOR-85";
            WriteValue = new BVorOutputSelector(lib);

            IEnumerable<ComboBoxItemViewModel> kitItems = WriteValue.KitGetInstance().GetBitfieldKeyValue().Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });

            // The label is the title of the kit item's entity; the getter maps Kit to an int
            // matching the item Tags, and the setter casts the chosen Tag back to EKitOutputEnum.
            _kit = new ComboBoxViewModel<BVorOutputSelector>(a => ((iEntity)a.KitItemProxyType()).Title,
                a => (int)a.Kit,
                (val, src) =>
                {
                    src.Kit = (EKitOutputEnum)val;
                })
            { LeftColumnGridWidth = new System.Windows.GridLength(120), RightColumnGridWidth = new System.Windows.GridLength(135) };
            _kit.Items.AddRange(kitItems);
            ActivateItem(_kit);

            IEnumerable<ComboBoxItemViewModel> inputSelItems = WriteValue.InputSelectionGetInstance().GetBitfieldKeyValue().Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });

            // The label is fixed, and InputSelection makes the same int-to-enum round trip through
            // the item Tags.
            _inputSel = new ComboBoxViewModel<BVorOutputSelector>(_ => "Выбор входа",
                a => (int)a.InputSelection,
                (inp, a) =>
                {
                    a.InputSelection = (EInputSelectionEnum)inp;
                })
            { LeftColumnGridWidth = new System.Windows.GridLength(120), RightColumnGridWidth = new System.Windows.GridLength(135) };
            _inputSel.Items.AddRange(inputSelItems);
            ActivateItem(_inputSel);

            // Shows the values of the freshly built selector before any device sample arrives.
            Update(WriteValue);
        }

        public void Init(IAscd driver, CancellationToken cancel)
        {
            _driver = driver.Driver;

            // The chosen item is dropped, so any selection in either box raises a write, until
            // cancel fires.
            _kit.OnSelected.Select(_ => System.Reactive.Unit.Default).Subscribe(WriteRequested, cancel);
            _inputSel.OnSelected.Select(_ => System.Reactive.Unit.Default).Subscribe(WriteRequested, cancel);
            IsInit = true;
            // Sets visibility at once from the current connected-blocks value.
            OnNext(driver.BlocksConnected.Value);
        }

        public void OnNext(Sample<BVorOutputSelector> value)
        {
            // While IsInProgress is set, samples are ignored, so they cannot replace WriteValue
            // partway through an operation.
            if (IsInProgress) return;

            // Error samples and null values leave the shown state as it is.
            if (!value.IsError && value.Value != null)
            {
                WriteValue = value.Value;
                Update(WriteValue);
            }
        }

        public override void OnNext(EConnectedBlocksEnum value)
        {
            // Only Bkpc30Bpr2 shows the selector, the four listed configurations hide it, and any
            // other value throws.
            switch (value)
            {
                case EConnectedBlocksEnum.Bkpc30Bpr1Pzk1:
                case EConnectedBlocksEnum.Bkpc30Bpr1OneIrsRdrNoRef:
                case EConnectedBlocksEnum.Bkpc30Bpr1TwoIrsRdrNoRef:
                case EConnectedBlocksEnum.Bkpc30Bpr1Pzk3:
                    IsVisible = false;
                    break;
                case EConnectedBlocksEnum.Bkpc30Bpr2:
                    IsVisible = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override BVorOutputSelector WriteValue { get; set; }

        protected override Task SetOutputSelector(BVorOutputSelector values)
        {
            // Needs Init to have run, since _driver is set there; the lambda copies the instance
            // of values into the one the driver supplies.
            return _driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(values.GetInstance()));
        }

        protected override Task<BVorOutputSelector> GetOutputSelector()
        {
            return _driver.GetVorOutputSelector();
        }
    }
}
