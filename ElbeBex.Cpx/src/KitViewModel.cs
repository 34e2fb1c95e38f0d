/*
 * Keeps one kit's device units as an all-active Caliburn.Micro conductor, every unit sharing one
 * common DirectionViewModel in which it claims or releases a direction number. Units come from a
 * selection dialog or from given ComplexItem records.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Cpx
{
  [Export]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class KitViewModel : Conductor<UnitViewModel>.Collection.AllActive
  {
    private readonly DirectionViewModel _commonDirection;
    private readonly KitTypeEnum _kit;
    private readonly DeviceTypeInfo[] _deviceTypes;
    private readonly SelectItemModel[] _selectItems;

    public KitViewModel(DirectionViewModel commonDirection, KitTypeEnum kit, DeviceTypeInfo[] deviceTypes)
    {
      _commonDirection = commonDirection;
      _kit = kit; _deviceTypes = deviceTypes;

      _selectItems =
        _deviceTypes.Select(
          b =>new SelectItemModel(b.Title, b.Description, b.Vid))
            .ToArray();
    }

    public void AddNewDevice()
    {
      // A null result ends the method with nothing added; otherwise the chosen item's Tag is cast
      // to int as the new device's Vid.
      var deviceTypeInfo = IoC.Get<IWindowManager>().ShowSelectOneDialog(RS.KitViewModel_AddNewDevice_Caption, RS.KitViewModel_AddNewDevice_Caption, RS.KitViewModel_AddNewDevice_AddBtn,RS.KitViewModel_AddNewDevice_CancelBtn ,_selectItems);
      if (deviceTypeInfo == null)
        return;

      AddDevice(new ComplexItem
      {
        Direction = 0,
        Kit = new KitType {Value = _kit},
        Optional = false,
        Vid = (int)deviceTypeInfo.Tag
      });
    }

    public void Remove(UnitViewModel vm)
    {
      DeactivateItem(vm,true);
      // Writing true returns this unit's direction to the common set, undoing the false its
      // constructor or CheckDirection wrote.
      _commonDirection.Set(vm.Direction,true);
    }

    public void AddDevice(ComplexItem complexItem)
    {
      // An unknown Vid still yields a unit, titled with the unknown-device text.
      var unknown = _deviceTypes.FirstOrDefault(b => b.Vid == complexItem.Vid) ?? new DeviceTypeInfo() {Title = RS.KitViewModel_AddDevice_UNKNOWN_DEVICE };
      UnitViewModel unitViewModel = new UnitViewModel(complexItem, _commonDirection)
      {
        DisplayName = unknown.Title,
      };
      ActivateItem(unitViewModel);
      unitViewModel.Parent = this;
    }
  }
}
