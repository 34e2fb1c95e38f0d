/*
 * Edits the VOR output selector through a sensitivity combo box and three switches for RPM ban,
 * control mode and AFUM correctness, all bound to fields of WriteValue. Init stores the driver and
 * turns every control change into a WriteRequested signal. SetOutputSelector and GetOutputSelector
 * go through that driver, so Init must run before either is called. Incoming samples replace
 * WriteValue unless a write is in progress, and the panel is shown only for the Vor block.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using CommonKit;

namespace ElbeBex.Mds.ManualMode
{
  public class VorOutputSelectorViewModel : OutputSelectorViewModel<BVorOutputSelector>, IObserver<Sample<BVorOutputSelector>>
  {
    private readonly SliderViewModel<BVorOutputSelector> _control;
    private readonly SliderViewModel<BVorOutputSelector> _rpmBan;
    private readonly SliderViewModel<BVorOutputSelector> _afumCorrect;
    private readonly ComboBoxViewModel<BVorOutputSelector> _sensitivity;

    private IMds _driver;

    public VorOutputSelectorViewModel(IWindowManager windowManager, iDeviceLibrary lib)
      : base(windowManager)
    {
      DisplayName = "Входные сигналы VOR-85";

      WriteValue = new BVorOutputSelector(lib);

      // Combo items come from the bitfield's key/value pairs: the value becomes the display text
      // and the key becomes the Tag.
      var values = InstanceAdapter
        .GetBitfieldKeyValue(WriteValue.RpmSensitivityGetInstance())
        .Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });

      // The getter casts the enum to int and the setter casts the selected int back, so the item
      // keys have to match ERpmSensitivityEnum values.
      _sensitivity = new ComboBoxViewModel<BVorOutputSelector>(a => a.RpmSensitivityItemProxyType().Title,
        a => (int)a.RpmSensitivity, (inp, a) => { a.RpmSensitivity = (ERpmSensitivityEnum)inp; })
      {
        LeftColumnGridWidth = new GridLength(1, GridUnitType.Star),
        RightColumnGridWidth = new GridLength(160)
      };

      _sensitivity.Items.AddRange(values);
      ActivateItem(_sensitivity);

      // Each switch maps true to one enum member and false to the other: On/Off here, then
      // Local/Remote and Correct/UnCorrect below.
      _rpmBan = new SliderViewModel<BVorOutputSelector>(a => a.RpmBanItemProxyType().Title,
        a => a.RpmBan == ERpmBanEnum.On,
        (val, a) => { a.RpmBan = val ? ERpmBanEnum.On : ERpmBanEnum.Off; })
      {
        LeftColumnGridWidth = new GridLength(1, GridUnitType.Star),
        RightColumnGridWidth = new GridLength(160)
      };
      ActivateItem(_rpmBan);

      _control = new SliderViewModel<BVorOutputSelector>(a => a.ControlItemProxyType().Title,
        a => a.Control == EControlEnum.Local,
        (val, src) => { src.Control = val ? EControlEnum.Local : EControlEnum.Remote; })
      {
        LeftColumnGridWidth = new GridLength(1, GridUnitType.Star),
        RightColumnGridWidth = new GridLength(160)
      };
      ActivateItem(_control);

      _afumCorrect = new SliderViewModel<BVorOutputSelector>(a => a.AfumCorrectItemProxyType().Title,
        a => a.AfumCorrect == EAfumStateEnum.Correct,
        (val, src) => { src.AfumCorrect = val ? EAfumStateEnum.Correct : EAfumStateEnum.UnCorrect; })
      {
        LeftColumnGridWidth = new GridLength(1, GridUnitType.Star),
        RightColumnGridWidth = new GridLength(160)
      };
      ActivateItem(_afumCorrect);

      // Shows the default WriteValue in the controls before any driver or sample exists.
      Update(WriteValue);
    }

    public void Init(IAscd driver, CancellationToken cancel)
    {
      _driver = driver.Driver;

      // Change payloads are discarded, so only the fact of a change reaches WriteRequested. Each
      // subscription ends when cancel is cancelled.
      _sensitivity.OnSelected
        .Select(_ => Unit.Default)
        .Subscribe(WriteRequested, cancel);

      _control.OnSwitchChanged
        .Select(_ => Unit.Default)
        .Subscribe(WriteRequested, cancel);

      _rpmBan.OnSwitchChanged
        .Select(_ => Unit.Default)
        .Subscribe(WriteRequested, cancel);

      _afumCorrect.OnSwitchChanged
        .Select(_ => Unit.Default)
        .Subscribe(WriteRequested, cancel);

      // Applies visibility for the block connected at initialisation.
      OnNext(driver.BlocksConnected.Value);

      IsInit = true;
    }

    public override void OnNext(EConnectedBlocksEnum value)
    {
      switch (value)
      {
        case EConnectedBlocksEnum.UrbA:
        case EConnectedBlocksEnum.UrbArinc:
        case EConnectedBlocksEnum.AscdDpmvvvd:
        case EConnectedBlocksEnum.AscdDmi:
          IsVisible = false;
          break;
        case EConnectedBlocksEnum.Vor:
          IsVisible = true;
          break;
        default:
          // A value outside the listed members throws ArgumentOutOfRangeException.
          throw new ArgumentOutOfRangeException();
      }
    }

    protected override BVorOutputSelector WriteValue { get; set; }

    public void OnNext(Sample<BVorOutputSelector> value)
    {
      // While a write is in progress, incoming samples are dropped so they cannot replace
      // WriteValue partway through.
      if (IsInProgress)
      {
        return;
      }

      // Error samples and null values leave WriteValue and the controls unchanged.
      if (!value.IsError && value.Value != null)
      {
        WriteValue = value.Value;
        Update(WriteValue);
      }
    }

    protected override Task SetOutputSelector(BVorOutputSelector values)
    {
      // The driver supplies the instance to modify, and copyFrom fills it from the instance of
      // values rather than passing values itself.
      return _driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(values.GetInstance()));
    }

    protected override Task<BVorOutputSelector> GetOutputSelector()
    {
      return _driver.GetVorOutputSelector();
    }
  }
}
