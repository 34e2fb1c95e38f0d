/*
 * Editable view model for one ConfID_Loc_Vor_Sp50Loc value. It builds two combo boxes, ID and
 * Mode, filled from enum key/value pairs, and three text boxes, Fid, CamID and CodeMorse, each
 * reading and writing its field through getter and setter lambdas. A change in any child raises a
 * ConfIdChangedEvent through Buble. Update and the IsEnabled setter then recompute which children
 * are enabled from CurrentValue's ID and Mode.
 */
namespace ElbeBex.Mds
{
    using Net.Services.Gspn1.Cuba;
    using System;
    using System.Linq;

    public class ConfIdViewModel<T> : ControlsGroupViewModel<T, ConfID_Loc_Vor_Sp50Loc>
    {
        public ConfIdViewModel(Func<T, string> title, Func<T, ConfID_Loc_Vor_Sp50Loc> getter, Action<ConfID_Loc_Vor_Sp50Loc, T> setter, ConfID_Loc_Vor_Sp50Loc currentValue)
            : base(title, getter, setter)
        {
            // CurrentValue is set before the children are built because the item lists below come
            // from its IDGetInstance and ModeGetInstance.
            CurrentValue = currentValue;

            // The getter and setter convert between ETurnOnOffEnum and int, matching the int keys
            // that are stored as each item's Tag.
            var idVm = new ComboBoxViewModel<ConfID_Loc_Vor_Sp50Loc>(a => a.IDItemProxyType().Title, a => (int)a.ID, (onOff, a) => a.ID = (ETurnOnOffEnum)onOff);
            var idItems = InstanceAdapter.GetEnumKeyValue(CurrentValue.IDGetInstance());
            idVm.Items.AddRange(from a in idItems select new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });

            idVm.OnSelected.Subscribe(model => Buble(new ConfIdChangedEvent()));

            // This combo is kept only as a local and is never touched by SetItemsEnabled, so the
            // ID stays selectable even when it is Выключить.
            ActivateItem(idVm);

            _mode = new ComboBoxViewModel<ConfID_Loc_Vor_Sp50Loc>(a => a.ModeItemProxyType().Title, a => (int)a.Mode, (modeMorse, a) => a.Mode = (EModeEnum)modeMorse);
            var modeItems = InstanceAdapter.GetEnumKeyValue(CurrentValue.ModeGetInstance());
            _mode.Items.AddRange(from a in modeItems select new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });

            _mode.OnSelected.Subscribe(model => Buble(new ConfIdChangedEvent()));

            ActivateItem(_mode);

            // Fid is shown through the base ToString helper and parsed back with GetDoubleValue,
            // which is also given a selector for the Fid field.
            _fId = new TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc>(a => a.FidItemProxyType().Title, 
                a => ToString(a.Fid), (fid, a) => a.Fid = GetDoubleValue(fid, conf => conf.Fid));
            _fId.OnChanged.Subscribe(_ => Buble(new ConfIdChangedEvent()));
            ActivateItem(_fId);

            _camId = new TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc>(a => a.CamIDItemProxyType().Title, 
                a => ToString(a.CamID), (camId, a) => a.CamID = GetDoubleValue(camId, conf => conf.CamID));
            _camId.OnChanged.Subscribe(_ => Buble(new ConfIdChangedEvent()));
            ActivateItem(_camId);

            _morse = new TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc>(a => a.CodeMorseItemProxyType().Title, 
                a => a.CodeMorse, (codeMorse, a) => a.CodeMorse = codeMorse);
            _morse.OnChanged.Subscribe(_ => Buble(new ConfIdChangedEvent()));
            ActivateItem(_morse);
        }

        #region methods

        public override void Update(T value)
        {
            base.Update(value);
            // Runs after base.Update so the enabled states follow CurrentValue as the base leaves
            // it. The constructor never calls SetItemsEnabled, so the states are first applied
            // here or in the IsEnabled setter.
            SetItemsEnabled(CurrentValue);
        }

        private void SetItemsEnabled(ConfID_Loc_Vor_Sp50Loc value)
        {
            // Example: when ID is Выключить, all four fields are disabled. For any other ID, Mode,
            // Fid and CamID are enabled, and CodeMorse is enabled only when Mode is Морзе.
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
                // After the base setter runs, the child states are recomputed from CurrentValue
                // rather than copied from value.
                SetItemsEnabled(CurrentValue);
            }
        }

        #endregion IsEnabled 

        #endregion props

        #region fields

        /// <summary>
        /// These four are kept as fields because SetItemsEnabled toggles them; the ID combo is not
        /// stored.
        /// </summary>
        private readonly ComboBoxViewModel<ConfID_Loc_Vor_Sp50Loc> _mode;
        private readonly TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc> _fId;
        private readonly TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc> _camId;
        private readonly TextBoxViewModel<ConfID_Loc_Vor_Sp50Loc> _morse;

        #endregion fields
    }
}
