/*
 * Edits VOR beacon settings held in a VorMode through text boxes, a direction combo box and a
 * ConfId editor. The base class receives two delegates: a read that calls GetVorMode and a write
 * that copies the edited mode's instance into the object SetVorMode supplies. Each text box and
 * the combo box calls WriteChange when edited. A ConfIdChangedEvent also triggers WriteChange.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services;
using Net.Services.Gspn1.Cuba;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class VorBeaconViewModel : BaseBeaconViewModel<VorMode>, IEventHanlde<ConfIdChangedEvent>
    {
        public VorBeaconViewModel(IGspn1 gen, IUddbNetService urb) : base(gen,
            g => g.GetVorMode(), (g, mode) => g.SetVorMode(a => a.GetInstance().copyFrom(mode.GetInstance())))
        {
            // The initial mode is built from urb; the direction list and the ConfId editor are
            // created from it, and it seeds all controls at the end of the constructor.
            Mode = new VorMode(urb);
            // Power is displayed through the ToString helper and parsed back by GetDoubleValue,
            // which also receives a selector for the same field.
            var powerBox = new TextBoxViewModel<VorMode>(a => a.Baseparam.PowerItemProxyType().Title,
                a => ToString(a.Baseparam.Power),
                (power, a) =>
                {
                    a.Baseparam.Power = GetDoubleValue(power, m => m.Baseparam.Power);
                });
            powerBox.OnChanged.Subscribe(_ => { WriteChange(); });
            ActivateItem(powerBox);

            // Frequency differs from the other fields: it is shown with plain ToString and parsed
            // with GetLongValue instead of GetDoubleValue.
            var freqBox = new TextBoxViewModel<VorMode>(a => a.Baseparam.FreqItemProxyType().Title,
                a => a.Baseparam.Freq.ToString(),
                (power, a) =>
                {
                    a.Baseparam.Freq = GetLongValue(power, m => m.Baseparam.Freq);
                });
            freqBox.OnChanged.Subscribe(_ => { WriteChange(); });
            ActivateItem(freqBox);

            var f30Box = new TextBoxViewModel<VorMode>(a => a.F30ItemProxyType().Title,
                a => ToString(a.F30),
                (f30, a) =>
                {
                    a.F30 = GetDoubleValue(f30, m => m.F30);
                });
            f30Box.OnChanged.Subscribe(_ => { WriteChange(); });
            ActivateItem(f30Box);

            var cam30Box = new TextBoxViewModel<VorMode>(a => a.Cam30ItemProxyType().Title,
                a => ToString(a.Cam30),
                (cam30, a) =>
                {
                    a.Cam30 = GetDoubleValue(cam30, m => m.Cam30);
                });
            cam30Box.OnChanged.Subscribe(_ => { WriteChange(); });
            ActivateItem(cam30Box);

            var camfmBox = new TextBoxViewModel<VorMode>(a => a.CamFMItemProxyType().Title,
                a => ToString(a.CamFM),
                (camfm, a) =>
                {
                    a.CamFM = GetDoubleValue(camfm, m => m.CamFM);
                });
            camfmBox.OnChanged.Subscribe(_ => { WriteChange(); });
            ActivateItem(camfmBox);

            var ffmBox = new TextBoxViewModel<VorMode>(a => a.FFMItemProxyType().Title,
                a => ToString(a.FFM),
                (ffm, a) =>
                {
                    a.FFM = GetDoubleValue(ffm, m => m.FFM);
                });
            ffmBox.OnChanged.Subscribe(_ => { WriteChange(); });
            ActivateItem(ffmBox);

            var devfmBox = new TextBoxViewModel<VorMode>(a => a.DevFMItemProxyType().Title,
                a => ToString(a.DevFM),
                (devfm, a) =>
                {
                    a.DevFM = GetDoubleValue(devfm, m => m.DevFM);
                });
            devfmBox.OnChanged.Subscribe(_ => { WriteChange(); });
            ActivateItem(devfmBox);

            var azimuthBox = new TextBoxViewModel<VorMode>(a => a.AzimuthItemProxyType().Title,
                a => ToString(a.Azimuth),
                (azimuth, a) =>
                {
                    a.Azimuth = GetDoubleValue(azimuth, m => m.Azimuth);
                });
            azimuthBox.OnChanged.Subscribe(_ => { WriteChange(); });
            ActivateItem(azimuthBox);

            // Each enum key/value pair becomes one item, with Key in Tag and Value as the shown
            // text.
            var direction = InstanceAdapter.GetEnumKeyValue(Mode.DirectionGetInstance())
                .Select(a => new ComboBoxItemViewModel
                {
                    DisplayName = a.Value,
                    Tag = a.Key
                });
            // The selected item's int is cast to EDirectionEnum on write, and the current
            // direction is cast back to int to select it.
            var directionBox = new ComboBoxViewModel<VorMode>(a => a.DirectionItemProxyType().Title,
                a => (int)a.Direction,
                (dir, a) => a.Direction = (EDirectionEnum)dir);
            directionBox.Items.AddRange(direction);
            directionBox.OnSelected.Subscribe(model => { WriteChange(); });
            ActivateItem(directionBox);

            // The getter wraps a.Id's instance in a new ConfID_Loc_Vor_Sp50Loc, and the setter
            // copies the edited id's instance into a.Id. No change subscription is made here;
            // ConfId changes reach the device through the Hanlde method below.
            ActivateItem(new ConfIdViewModel<VorMode>(a => a.IdItemProxyType().Title,
                a => new ConfID_Loc_Vor_Sp50Loc(a.Id.GetInstance()),
                (id, a) => { a.Id.GetInstance().copyFrom(id.GetInstance()); }, Mode.Id));

            // Fills every control from the initial mode before any read from the generator.
            UpdateItem(Mode);
        }

        /// <summary>
        /// Writes the current mode whenever a ConfIdChangedEvent arrives.
        /// </summary>
        public void Hanlde(ConfIdChangedEvent message)
        {
            WriteChange();
        }
    }
}
