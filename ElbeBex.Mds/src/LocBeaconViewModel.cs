/*
 * Builds an editing panel for a LocMode. The constructor gives the base class a reader (GetLocMode
 * on the generator) and a writer (SetLocMode, which copies the edited mode's instance into the
 * target). It then creates Mode and adds one child view model per field. Each child gets a title
 * selector, a getter that shows the field as text or an index, and a setter that writes the parsed
 * value back. Every text change, combo selection or handled ConfIdChangedEvent calls WriteChange,
 * and UpdateItem(Mode) runs last, after all children are added.
 */
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services;
using Net.Services.Gspn1.Cuba;
using ElbeBex.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ElbeBex.Mds
{
    /// <summary>
    /// LocBeaconViewModel
    /// </summary>
    public class LocBeaconViewModel :
        BaseBeaconViewModel<LocMode>,
         IEventHanlde<ConfIdChangedEvent>
    {

        /// <summary>
        /// LocBeaconViewModel
        /// </summary>
        /// <param name="gen"></param>
        /// <param name="urb"></param>
        public LocBeaconViewModel(IGspn1 gen, IUddbNetService urb) : base(gen,
            (a) => { return a.GetLocMode(); },
            (g, mode) => { return g.SetLocMode((a) => { a.GetInstance().copyFrom(mode.GetInstance()); }); })
        {
            // Mode must be set first, because the direction combo and the configuration-id item
            // below read Mode.DirectionGetInstance() and Mode.Id while they are built.
            Mode = new LocMode(urb);
            {
                // Power is parsed as a double; the setter passes the text to GetDoubleValue
                // together with a selector for the same property.
                var model = new TextBoxViewModel<LocMode>(a => a.Baseparam.PowerItemProxyType().Title, a => ToString(a.Baseparam.Power),
                                (pw, a) => { a.Baseparam.Power = GetDoubleValue(pw, m => m.Baseparam.Power); });
                model.OnChanged.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            {
                // Frequency is the only text field here parsed with GetLongValue, and it is shown
                // through the field's own ToString rather than the ToString helper.
                var model = new TextBoxViewModel<LocMode>(a => a.Baseparam.FreqItemProxyType().Title, a => a.Baseparam.Freq.ToString(),
                                (freq, a) => { a.Baseparam.Freq = GetLongValue(freq, m => m.Baseparam.Freq); });
                model.OnChanged.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            {
                var model = new TextBoxViewModel<LocMode>(a => a.FopItemProxyType().Title, a => ToString(a.Fop),
                                (fop, a) => { a.Fop = GetDoubleValue(fop, m => m.Fop); });
                model.OnChanged.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            {
                var model = new TextBoxViewModel<LocMode>(a => a.Cam90ItemProxyType().Title, a => ToString(a.Cam90),
                                (cam90, a) => { a.Cam90 = GetDoubleValue(cam90, m => m.Cam90); });
                model.OnChanged.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            {
                var model = new TextBoxViewModel<LocMode>(a => a.Cam150ItemProxyType().Title, a => ToString(a.Cam150),
                                (cam150, a) => { a.Cam150 = GetDoubleValue(cam150, m => m.Cam150); });
                model.OnChanged.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            {
                var model = new TextBoxViewModel<LocMode>(a => a.DdmItemProxyType().Title, a => ToString(a.Ddm),
                                (ddm, a) => { a.Ddm = GetDoubleValue(ddm, m => m.Ddm); });
                model.OnChanged.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            {
                var model = new TextBoxViewModel<LocMode>(a => a.SdmItemProxyType().Title, a => ToString(a.Sdm),
                                (sdm, a) => { a.Sdm = GetDoubleValue(sdm, m => m.Sdm); });
                model.OnChanged.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            {
                var model = new TextBoxViewModel<LocMode>(a => a.PhaseItemProxyType().Title, a => ToString(a.Phase),
                                (phase, a) => { a.Phase = GetDoubleValue(phase, m => m.Phase); });
                model.OnChanged.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            {
                // init items
                IEnumerable<ComboBoxItemViewModel> items = InstanceAdapter.GetEnumKeyValue(Mode.DirectionGetInstance()).Select(a =>
                {
                    // Each enum key/value pair becomes an entry that shows the value and keeps the
                    // key in Tag.
                    return new ComboBoxItemViewModel() { DisplayName = a.Value, Tag = a.Key };
                });
                // The combo works with the direction as an int: the getter casts Direction to int,
                // and the setter casts the chosen int back to EDirectionEnum.
                var model = new ComboBoxViewModel<LocMode>(a => a.DirectionItemProxyType().Title, a => (int)a.Direction, (dir, a) => { a.Direction = (EDirectionEnum)dir; });
                // Select is lazy, so the item view models are only created when AddRange
                // enumerates the sequence.
                model.Items.AddRange(items);
                model.OnSelected.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            // The getter wraps the current Id instance in a ConfID_Loc_Vor_Sp50Loc, and the setter
            // copies into the existing Id instance instead of replacing a.Id.
            ActivateItem(new ConfIdViewModel<LocMode>(a => a.IdItemProxyType().Title,
                                            a => new ConfID_Loc_Vor_Sp50Loc(a.Id.GetInstance()),
                                            (id, a) => { a.Id.GetInstance().copyFrom(id.GetInstance()); }, Mode.Id));
            UpdateItem(Mode);
        }

        /// <summary>
        /// Treats a configuration-id change like any other field edit, so it goes through the same
        /// WriteChange path.
        /// </summary>
        public void Hanlde(ConfIdChangedEvent message)
        {
            WriteChange();
        }
    }
}
