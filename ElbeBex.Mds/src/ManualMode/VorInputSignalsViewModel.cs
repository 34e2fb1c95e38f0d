/*
 * Shows VOR indicator readings as rows: a serviceability-bits row, two on/off rows for PchOn and
 * SchkReady, and three modulation rows. The rows start unknown and hidden, and the widget becomes
 * visible only when the Vor block is connected. Each valid sample refreshes the rows, while error
 * or null samples reset them to unknown.
 */
using System;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using CommonKit;

namespace ElbeBex.Mds.ManualMode
{
  public class VorInputSignalsViewModel : InputSignalsViewModel<SVorInputIndicator>, IObserver<Sample<SVorInputIndicator>>
  {
    public VorInputSignalsViewModel(iDeviceLibrary lib)
    {
      DisplayName = "Выходные сигналы VOR-85";

      var val = new SVorInputIndicator(lib);
      ActivateItem(new ServiceabilityViewModel<SVorInputIndicator>(_ => "Биты исправности", a => a.Serviceability));

      ActivateItem(new ValueWithStateViewModel<SVorInputIndicator>(a => a.Other.PchOnItemProxyType().Title,
        a => a.Other.PchOn, a => a.Other.PchOn ? "Включена" : "Отключена"));

      ActivateItem(new ValueWithStateViewModel<SVorInputIndicator>(a => a.Other.SchkReadyItemProxyType().Title,
        a => a.Other.SchkReady, a => a.Other.SchkReady ? "Готов" : "Не готов"));

      // Each modulation row counts as active for any type other than No and shows that type's
      // display name.
      ActivateItem(new ValueWithStateViewModel<SVorInputIndicator>(a => a.Modulation.Modulation400HzItemProxyType().Title,
        a => a.Modulation.Modulation400Hz != EModulationTypeEnum.No,
        a => a.Modulation.Modulation400Hz.GetDisplayName()));

      ActivateItem(new ValueWithStateViewModel<SVorInputIndicator>(a => a.Modulation.Modulation1300HzItemProxyType().Title,
        a => a.Modulation.Modulation1300Hz != EModulationTypeEnum.No,
        a => a.Modulation.Modulation1300Hz.GetDisplayName()));

      ActivateItem(new ValueWithStateViewModel<SVorInputIndicator>(a => a.Modulation.Modulation3000HzItemProxyType().Title,
        a => a.Modulation.Modulation3000Hz != EModulationTypeEnum.No,
        a => a.Modulation.Modulation3000Hz.GetDisplayName()));

      IsVisible = false;

      // A fresh indicator gives Update something to lay the rows out with before any sample
      // arrives; SetToUnknown then blanks their values.
      Update(val);
      SetToUnknown();

      IsVisible = false;
    }

    public override void OnNext(EConnectedBlocksEnum value)
    {
      IsVisible = value == EConnectedBlocksEnum.Vor;
    }

    public void OnNext(Sample<SVorInputIndicator> value)
    {
      // An error sample and a null value are treated alike: both reset every row to unknown.
      if (value.IsError || value.Value == null)
      {
        SetToUnknown();
      }
      else
      {
        Update(value.Value);
      }
    }
  }
}
