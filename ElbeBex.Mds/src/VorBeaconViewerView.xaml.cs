/*
 * Code-behind for the VOR beacon viewer, plus a view model that displays one VorMode read-only. It
 * adds eight numeric text boxes, a direction text box and a configuration-ID viewer, in that
 * order, each taking its title from the matching field's proxy type. It then pushes the mode to
 * all of them through Update. Seven numeric fields are rounded to two decimals with invariant
 * formatting, while frequency uses its own ToString. Direction is translated through a key/value
 * table built from the mode, falling back to the first entry for unknown numbers.
 */
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services;
using Net.Services.Gspn1.Cuba;
using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Логика взаимодействия для VorBeaconViewerView.xaml
    /// </summary>
    public partial class VorBeaconViewerView : ControlsGroupView
    {
        public VorBeaconViewerView()
        {
            InitializeComponent();
        }
    }

    public class VorBeaconViewerViewModel : ControlsGroupViewModel<VorMode>
    {
        public VorBeaconViewerViewModel(VorMode mode)
        {
            DisplayName = "";
            ActivateItem(new TextBoxViewModel<VorMode>(a => a.Baseparam.PowerItemProxyType().Title,
                                                       a => ToString(a.Baseparam.Power)) { IsReadOnly = true });
            // Freq is formatted with its own ToString, without the two-decimal rounding used by
            // the other fields.
            ActivateItem(new TextBoxViewModel<VorMode>(a => a.Baseparam.FreqItemProxyType().Title,
                                                       a => a.Baseparam.Freq.ToString()) { IsReadOnly = true });
            ActivateItem(new TextBoxViewModel<VorMode>(a => a.F30ItemProxyType().Title,
                                                       a => ToString(a.F30)) { IsReadOnly = true });
            ActivateItem(new TextBoxViewModel<VorMode>(a => a.Cam30ItemProxyType().Title,
                                                       a => ToString(a.Cam30)) { IsReadOnly = true });
            ActivateItem(new TextBoxViewModel<VorMode>(a => a.CamFMItemProxyType().Title,
                                                       a => ToString(a.CamFM)) { IsReadOnly = true });
            ActivateItem(new TextBoxViewModel<VorMode>(a => a.FFMItemProxyType().Title,
                                                       a => ToString(a.FFM)) { IsReadOnly = true });
            ActivateItem(new TextBoxViewModel<VorMode>(a => a.DevFMItemProxyType().Title,
                                                       a => ToString(a.DevFM)) { IsReadOnly = true });
            ActivateItem(new TextBoxViewModel<VorMode>(a => a.AzimuthItemProxyType().Title,
                                                       a => ToString(a.Azimuth)) { IsReadOnly = true });
            // Built once from the constructor's mode and captured by the formatter below, so every
            // later update uses this table.
            var dirItems = InstanceAdapter.GetEnumKeyValue(mode.DirectionGetInstance());
            ActivateItem(new TextBoxViewModel<VorMode>(a => a.DirectionItemProxyType().Title,
                                                       a =>
                                                       {
                                                           string str;
                                                           // An unknown direction number shows the first table
                                                           // entry; with an empty table, FirstOrDefault gives a
                                                           // default pair whose Value is null.
                                                           if (!dirItems.TryGetValue((int)a.Direction, out str))
                                                           {
                                                               return dirItems.FirstOrDefault().Value;
                                                           }
                                                           return str;
                                                       })
                          { IsReadOnly = true });
            // Id is cast to UrbType and wrapped in ConfID_Loc_Vor_Sp50Loc for display; the initial
            // mode.Id also goes to the viewer's constructor.
            ActivateItem(new ConfIdViewerViewModel<VorMode>(a => a.IdItemProxyType().Title,
                                                            a => new ConfID_Loc_Vor_Sp50Loc(((UrbType)a.Id).GetInstance()), mode.Id));
            // Runs after every item is activated so that all ten controls receive the initial
            // mode.
            Update(mode);
        }

        /// <summary>
        /// Rounding drops trailing zeros, so 6.0 shows as "6" and 2.718 as "2.72".
        /// </summary>
        private static string ToString(double value)
        {
            return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
        }
    }
}
