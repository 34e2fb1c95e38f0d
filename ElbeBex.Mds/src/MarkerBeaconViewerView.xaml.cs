/*
 * Code-behind for the marker beacon viewer, plus a read-only view model that shows one MarkerMode.
 * The view model adds six read-only text boxes, each pairing a title from the field's proxy type
 * with a formatter, then fills them by calling Update with the given mode. Numbers are rounded to
 * two decimals with invariant formatting, and the mode enum is shown as text from
 * InstanceAdapter's key/value table.
 */
using Caliburn.Micro;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.Gspn1.Cuba;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Логика взаимодействия для MarkerBeaconViewerView.xaml
    /// </summary>
    public partial class MarkerBeaconViewerView : ControlsGroupView
    {
        public MarkerBeaconViewerView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Update(mode) at the end of the constructor feeds the value to the text boxes added before
    /// it.
    /// </summary>
    public class MarkerBeaconViewerViewModel : ControlsGroupViewModel<MarkerMode>
    {
        public MarkerBeaconViewerViewModel(MarkerMode mode)
        {
            DisplayName = "";
            ActivateItem(new TextBoxViewModel<MarkerMode>(a => a.Baseparam.PowerItemProxyType().Title,
                                                          a => ToString(a.Baseparam.Power)) { IsReadOnly = true });
            ActivateItem(new TextBoxViewModel<MarkerMode>(a => a.Baseparam.FreqItemProxyType().Title,
                                                          a => ToString(a.Baseparam.Freq)) { IsReadOnly = true });
            ActivateItem(new TextBoxViewModel<MarkerMode>(a => a.FmodItemProxyType().Title,
                                                          a => ToString(a.Fmod)) { IsReadOnly = true });
            ActivateItem(new TextBoxViewModel<MarkerMode>(a => a.CamItemProxyType().Title,
                                                          a => ToString(a.Cam)) { IsReadOnly = true });
            // The lookup table is built once from the mode passed in and captured by the formatter
            // below, so later updates reuse it.
            var modeItems = InstanceAdapter.GetEnumKeyValue(mode.ModeGetInstance());
            ActivateItem(new TextBoxViewModel<MarkerMode>(a => a.ModeItemProxyType().Title,
                                                          a =>
                                                          {
                                                              string str;
                                                              // An unknown mode number shows the first table entry
                                                              // instead; with an empty table, FirstOrDefault gives
                                                              // a default pair whose Value is null.
                                                              if (!modeItems.TryGetValue((int)a.Mode, out str))
                                                              {
                                                                  return modeItems.FirstOrDefault().Value;
                                                              }
                                                              return str;
                                                          })
                          { IsReadOnly = true });
            ActivateItem(new TextBoxViewModel<MarkerMode>(a => a.DotsRateItemProxyType().Title,
                                                          a => ToString(a.DotsRate)) { IsReadOnly = true });
            // Must come after every item is activated so that each text box receives the initial
            // value.
            Update(mode);
        }

        /// <summary>
        /// Same rounding as the base helper, e.g. 1.234 shows as "1.23".
        /// </summary>
        private static string ToString(double value)
        {
            return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
        }
    }
}
