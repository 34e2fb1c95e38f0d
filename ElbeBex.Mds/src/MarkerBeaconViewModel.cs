/*
 * Builds the same kind of field panel for a MarkerMode. The base class gets GetMarkerMode as its
 * reader and SetMarkerMode as its writer, which copies the edited instance into the target. After
 * Mode is created, the constructor adds text boxes for power, frequency, Fmod and Cam, a combo for
 * the marker mode, and a text box for DotsRate. Each edit or selection calls WriteChange, and
 * UpdateItem(Mode) runs once every child is in place.
 */
using Net.Services;
using Net.Services.Gspn1.Cuba;
using ElbeBex.View;
using System;
using System.Linq;

namespace ElbeBex.Mds
{
    /// <summary>
    /// MarkerBeaconViewModel
    /// </summary>
    public class MarkerBeaconViewModel : BaseBeaconViewModel<MarkerMode>
    {
        /// <summary>
        /// MarkerBeaconViewModel
        /// </summary>
        /// <param name="gen"></param>
        /// <param name="urb"></param>
        public MarkerBeaconViewModel(IGspn1 gen, IUddbNetService urb) : base(gen,
            (a) => { return a.GetMarkerMode(); },
            (g, mode) => { return g.SetMarkerMode((a) => { a.GetInstance().copyFrom(mode.GetInstance()); }); })
        {
            // Mode is created before the items because the mode combo reads Mode.ModeGetInstance()
            // to list its entries.
            Mode = new MarkerMode(urb);
            {
                var model = new TextBoxViewModel<MarkerMode>(a => a.Baseparam.PowerItemProxyType().Title, a => ToString(a.Baseparam.Power),
                                (power, a) => { a.Baseparam.Power = GetDoubleValue(power, m => m.Baseparam.Power); });
                model.OnChanged.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            {
                // Unlike the other text fields, frequency is parsed as a long through
                // GetLongValue.
                var model = new TextBoxViewModel<MarkerMode>(a => a.Baseparam.FreqItemProxyType().Title, a => ToString(a.Baseparam.Freq),
                                (freq, a) => { a.Baseparam.Freq = GetLongValue(freq, m => m.Baseparam.Freq); });
                model.OnChanged.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            {
                var model = new TextBoxViewModel<MarkerMode>(a => a.FmodItemProxyType().Title, a => ToString(a.Fmod),
                                (fmod, a) => { a.Fmod = GetDoubleValue(fmod, m => m.Fmod); });
                model.OnChanged.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            {
                var model = new TextBoxViewModel<MarkerMode>(a => a.CamItemProxyType().Title, a => ToString(a.Cam),
                                (cam, a) => { a.Cam = GetDoubleValue(cam, m => m.Cam); });
                model.OnChanged.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            {
                // Each enum key/value pair becomes an entry that shows the value and keeps the key
                // in Tag; the lazy sequence is enumerated by AddRange.
                var items =
                InstanceAdapter.GetEnumKeyValue(Mode.ModeGetInstance())
                    .Select(a => new ComboBoxItemViewModel() { DisplayName = a.Value, Tag = a.Key });

                // The getter gives the combo Mode as an int, and the setter casts the chosen int
                // back to EModeMarkerEnum.
                var model = new ComboBoxViewModel<MarkerMode>(a => a.ModeItemProxyType().Title, a => (int)a.Mode, (dir, a) => { a.Mode = (EModeMarkerEnum)dir; });
                model.Items.AddRange(items);
                model.OnSelected.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            {
                // DotsRate is read as a double and then cast to long, which truncates toward zero:
                // text parsed to 2.9 stores 2.
                var model = new TextBoxViewModel<MarkerMode>(a => a.DotsRateItemProxyType().Title, a => ToString(a.DotsRate),
                                (dotsRate, a) => { a.DotsRate = (long)GetDoubleValue(dotsRate, m => m.DotsRate); });
                model.OnChanged.Subscribe(_ => { WriteChange(); });
                this.ActivateItem(model);
            }
            UpdateItem(Mode);
        }
    }
}
