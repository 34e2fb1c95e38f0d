/*
 * Shows and writes the ILS receiver unit's output selector, which has a kit and an input
 * selection. WriteValue holds the selector on display. Choosing a combo item asks the base class
 * to write it, and device samples replace it when no write is in progress. The group is visible
 * only in the VorAndIlsConnected state. Init must run after construction to attach the driver that
 * SetOutputSelector and GetOutputSelector call.
 */
#region using

using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;

#endregion

namespace ElbeBex.Mds.ManualMode
{
    public class IlsReceiverUnitOutputSelectorViewModel : 
        OutputSelectorViewModel<BIlsOutputSelector>,
        IObserver<Sample<BIlsOutputSelector>>
    {
        private Net.Services.Mds.IMds _driver;
        private readonly ComboBoxViewModel<BIlsOutputSelector> _kit, _inputSel;
        protected override BIlsOutputSelector WriteValue { get; set; }

        public IlsReceiverUnitOutputSelectorViewModel(IWindowManager windowManager, iDeviceLibrary lib) : base(windowManager)
        {
            DisplayName = "БРП ILS-85";

            WriteValue = new BIlsOutputSelector(lib);

            var items = WriteValue.KitGetInstance().GetBitfieldKeyValue()
                .Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });
            // Each combo box gets a title taken from the value, a getter that turns the field into
            // its integer key, and a setter that casts a chosen key back onto a selector's field.
            _kit = new ComboBoxViewModel<BIlsOutputSelector>(a => a.KitItemProxyType().Title,
                                                 a => (int) a.Kit,
                                                 (val, src) => src.Kit = (EKitOutputEnum) val)
                       { LeftColumnGridWidth = new GridLength(120), RightColumnGridWidth = new GridLength(135) };
            _kit.Items.AddRange(items);
            ActivateItem(_kit);

            var inpSelItems = WriteValue.InputSelectionGetInstance().GetBitfieldKeyValue()
                .Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });

            _inputSel = new ComboBoxViewModel<BIlsOutputSelector>(
                _ => "Выбор входа", 
                a => (int) a.InputSelection,
                (inp, a) => a.InputSelection = (EInputSelectionEnum) inp)
                    { LeftColumnGridWidth = new GridLength(120), RightColumnGridWidth = new GridLength(135) };

            _inputSel.Items.AddRange(inpSelItems);
            ActivateItem(_inputSel);

            // Fills both combo boxes from the new, unread WriteValue before any device data
            // arrives.
            Update(WriteValue);
        }

        public void Init(Net.Services.Mds.IAscd driver, System.Threading.CancellationToken cancel)
        {
            _driver = driver.Driver;
            // Когда меняем выбор из комбоboxsa                      
            _kit.OnSelected.Select(_ => Unit.Default).Subscribe(WriteRequested, cancel);            
            _inputSel.OnSelected.Select(_ => Unit.Default).Subscribe(WriteRequested, cancel);

            IsInit = true;

            // Applies the current connection state at once instead of waiting for the next change
            // from BlocksConnected.
            OnNext(driver.BlocksConnected.Value);
        }

        public void OnNext(Sample<BIlsOutputSelector> value)
        {
            // While IsInProgress is set, samples are dropped so they cannot overwrite WriteValue
            // or the shown choices; error samples and null values are also ignored.
            if (IsInProgress)
                return;
            
            if (!value.IsError && value.Value != null)
            {
                WriteValue = value.Value;
                Update(WriteValue);
            }
        }

        /// <summary>
        /// Only VorAndIlsConnected shows the group; an enum value not listed here throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override void OnNext(EConnectedBlocksEnum value)
        {
            switch (value)
            {
                case EConnectedBlocksEnum.Vor:
                case EConnectedBlocksEnum.VorAndIls:
                case EConnectedBlocksEnum.Disconnected:
                case EConnectedBlocksEnum.Ils:
                    IsVisible = false;
                    break;
                case EConnectedBlocksEnum.VorAndIlsConnected:
                    IsVisible = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override Task SetOutputSelector(BIlsOutputSelector values)
        {
            // The callback copies the instance inside values into the instance it receives,
            // instead of passing values itself.
            return _driver.SetIlsOutputSelector(a => a.GetInstance().copyFrom(values.GetInstance()));
        }
        
        protected override Task<BIlsOutputSelector> GetOutputSelector()
        {
            return _driver.GetIlsOutputSelector();
        }
    }
}
