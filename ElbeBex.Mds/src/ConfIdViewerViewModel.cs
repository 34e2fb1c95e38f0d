/*
 * Read-only counterpart of the ConfID editor. It shows the ID, Mode, Fid, CamID and CodeMorse of a
 * ConfID_Loc_Vor_Sp50Loc in text boxes that have no setter and IsReadOnly set, and it passes null
 * as the group's setter. ID and Mode appear as display names taken from enum key/value tables that
 * are built once from CurrentValue. Update and the IsEnabled setter grey out fields by the same ID
 * and Mode rules as the editor.
 */
namespace ElbeBex.Mds
{
    using Net.Services.Gspn1.Cuba;
    using System;
    using System.Linq;

    public class ConfIdViewerViewModel<T> : ControlsGroupViewModel<T, ConfID_Loc_Vor_Sp50Loc>
    {
        public ConfIdViewerViewModel(Func<T, string> title, Func<T, ConfID_Loc_Vor_Sp50Loc> getter, ConfID_Loc_Vor_Sp50Loc currentValue)
            : base(title, getter, null)
        {
            CurrentValue = currentValue;

            var idItems = InstanceAdapter.GetEnumKeyValue(CurrentValue.IDGetInstance());
            // If the ID's int value is missing from the table, the first entry's name is shown.
            // With an empty table, FirstOrDefault yields a default pair whose Value is null.
            var id = new TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc>(a => a.IDItemProxyType().Title,
                a => idItems.TryGetValue((int)a.ID, out string v) ? v : idItems.FirstOrDefault().Value, null) { IsReadOnly = true };
            // The ID box is a local, so SetItemsEnabled never greys it out.
            ActivateItem(id);

            var modeItems = InstanceAdapter.GetEnumKeyValue(CurrentValue.ModeGetInstance());
            // Same lookup and fallback as for ID, using the table from ModeGetInstance.
            _mode = new TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc>(a => a.ModeItemProxyType().Title,
                a => modeItems.TryGetValue((int)a.Mode, out string v) ? v : modeItems.FirstOrDefault().Value, null) { IsReadOnly = true };
            ActivateItem(_mode);

            _fId = new TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc>(a => a.FidItemProxyType().Title, a => ToString(a.Fid), null) { IsReadOnly = true };
            ActivateItem(_fId);

            _camId = new TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc>(a => a.CamIDItemProxyType().Title, a => ToString(a.CamID), null) { IsReadOnly = true };
            ActivateItem(_camId);

            _morse = new TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc>(a => a.CodeMorseItemProxyType().Title, a => a.CodeMorse, null) { IsReadOnly = true };
            ActivateItem(_morse);
        }

        #region methods

        public override void Update(T value)
        {
            base.Update(value);
            SetItemsEnabled(CurrentValue);
        }

        private void SetItemsEnabled(ConfID_Loc_Vor_Sp50Loc value)
        {
            // Example: when ID is not Выключить and Mode is not Морзе, Mode, Fid and CamID are
            // enabled and CodeMorse is greyed out.
            if (value.ID == ETurnOnOffEnum.Выключить)
            {
                _mode.IsEnabled = false;
                _fId.IsEnabled = false;
                _camId.IsEnabled = false;
                _morse.IsEnabled = false;
            }
            else
            {
                _mode.IsEnabled = true;
                _fId.IsEnabled = true;
                _camId.IsEnabled = true;
                _morse.IsEnabled = CurrentValue.Mode == EModeEnum.Морзе;
            }
        }

        #endregion methods

        #region props

        #region IsEnabled 

        public override bool IsEnabled
        {
            get => base.IsEnabled;
            set
            {
                base.IsEnabled = value;
                // Child states are recomputed after the base setter runs, as in the editor.
                SetItemsEnabled(CurrentValue);
            }
        }

        #endregion IsEnabled 

        #endregion props

        #region fields

        private readonly TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc> _mode;
        private readonly TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc> _fId;
        private readonly TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc> _camId;
        private readonly TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc> _morse;

        #endregion fields
    }
}
