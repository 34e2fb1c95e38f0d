/*
 * Builds the glide-beacon parameter editor: a group of text boxes and one combo box, each bound to
 * one field of a GlideMode. The base constructor gets two delegates. One reads the mode from the
 * generator with GetGlideMode. The other writes it back through SetGlideMode by copying the edited
 * mode's instance into the generator's instance with copyFrom. Every control's change event calls
 * WriteChange, and the final UpdateItem(Mode) call hands the fully built mode to the base class.
 */
using System;
using System.Linq;
using ElbeBex.Core;
using Net.Services;
using Net.Services.Gspn1.Cuba;

namespace ElbeBex.Mds
{
    public class GlideBeaconViewModel : BaseBeaconViewModel<GlideMode>
    {
        public GlideBeaconViewModel(IGspn1 gen, IUddbNetService urb)
			: base(gen, a => a.GetGlideMode(), (g, mode) =>
			g.SetGlideMode(a =>
                       a.GetInstance().copyFrom(mode.GetInstance()))) {
                // Mode is created before any control so that the binding lambdas and the Direction
                // lookup below have an object to work on.
                Mode = new GlideMode(urb);

                // Each text box takes three lambdas: one for the title from the field's proxy
                // type, one to format the value for display, and one to parse typed text back into
                // the mode; the extra selector passed to GetDoubleValue names the same field being
                // set.
                var power = new TextBoxViewModel<GlideMode>(a => a.Baseparam.PowerItemProxyType().Title,
                                                            a => ToString(a.Baseparam.Power),
                                                            (pw, a) => a.Baseparam.Power = GetDoubleValue(pw, m => m.Baseparam.Power));
                // The subscription is made before the item is activated, so edits from the first
                // one on reach WriteChange.
                power.OnChanged.Subscribe(_ => WriteChange());
                ActivateItem(power);

                // Frequency is formatted with its own ToString and parsed with GetLongValue,
                // unlike the other fields, which go through the ToString helper and
                // GetDoubleValue.
                var freq = new TextBoxViewModel<GlideMode>(a => a.Baseparam.FreqItemProxyType().Title,
                                                           a => a.Baseparam.Freq.ToString(),
                                                           (value, a) => a.Baseparam.Freq = GetLongValue(value, m => m.Baseparam.Freq));
                freq.OnChanged.Subscribe(_ => WriteChange());
                ActivateItem(freq);

                var fop = new TextBoxViewModel<GlideMode>(a => a.FopItemProxyType().Title,
                                                            a => ToString(a.Fop),
                                                            (value, a) => a.Fop = GetDoubleValue(value, m => m.Fop));
                fop.OnChanged.Subscribe(_ => WriteChange());
                ActivateItem(fop);

                var cam90 = new TextBoxViewModel<GlideMode>(a => a.Cam90ItemProxyType().Title,
                                                            a => ToString(a.Cam90),
                                                            (value, a) => a.Cam90 = GetDoubleValue(value, m => m.Cam90));
                cam90.OnChanged.Subscribe(_ => WriteChange());
                ActivateItem(cam90);

                var cam150 = new TextBoxViewModel<GlideMode>(a => a.Cam150ItemProxyType().Title,
                                                             a => ToString(a.Cam150),
                                                             (value, a) => a.Cam150 = GetDoubleValue(value, m => m.Cam150));
                cam150.OnChanged.Subscribe(_ => WriteChange());
                ActivateItem(cam150);

                var ddm = new TextBoxViewModel<GlideMode>(a => a.DdmItemProxyType().Title,
                                                            a => ToString(a.Ddm),
                            (value, a) => a.Ddm = GetDoubleValue(value, m => m.Ddm));
                ddm.OnChanged.Subscribe(_ => WriteChange());
                ActivateItem(ddm);

                var sdm = new TextBoxViewModel<GlideMode>(a => a.SdmItemProxyType().Title,
                                                            a => ToString(a.Sdm),
                            (value, a) => a.Sdm = GetDoubleValue(value, m => m.Sdm));
                sdm.OnChanged.Subscribe(_ => WriteChange());
                ActivateItem(sdm);

                var phase = new TextBoxViewModel<GlideMode>(a => a.PhaseItemProxyType().Title,
                                                            a => ToString(a.Phase),
                            (value, a) => a.Phase = GetDoubleValue(value, m => m.Phase));
                phase.OnChanged.Subscribe(_ => WriteChange());
                ActivateItem(phase);

                // The combo entries come from the key/value pairs of the Direction enum instance:
                // the value is shown, and the key is kept in Tag.
                var items = InstanceAdapter.GetEnumKeyValue(Mode.DirectionGetInstance())
                                           .Select(a => new ComboBoxItemViewModel
                                                        {
                                                            DisplayName = a.Value,
                                                            Tag = a.Key
                                                        });
                // Selection goes through an int cast both ways: Direction is read as (int), and
                // the chosen number is cast back to EDirectionEnum, so the Tag keys line up with
                // the enum's numeric values.
                var direction = new ComboBoxViewModel<GlideMode>(a => a.DirectionItemProxyType().Title,
                                                                a => (int)a.Direction,
                                                                (dir, a) => a.Direction = (EDirectionEnum)dir);
                direction.Items.AddRange(items);
                direction.OnSelected.Subscribe(_ => WriteChange());
                ActivateItem(direction);

                // This runs last, once every control exists and is subscribed.
                UpdateItem(Mode);
            }
    }
}
