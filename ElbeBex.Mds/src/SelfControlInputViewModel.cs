/*
 * Shows a group of input check rows filled from STestResults, plus a start button. Each row gets
 * its title from the result's proxy type and a state flag from comparing that input's result with
 * ETestResultEnum.SF. Pressing the button disables it and bubbles StartSelfControlEvent. The
 * button is enabled again when SelfControlCompleteEvent arrives. Update passes new results to
 * every updatable child, and SetToUnknown resets the rows to a gray unknown state.
 */
using System;
using Net.Services.ASCD;
using System.Windows.Media;
using System.Linq;
using CommonKit;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class SelfControlInputViewModel : ControlsGroupViewModel, IUpdatable<STestResults>, ICanUnknown, IEventHanlde<SelfControlCompleteEvent>
    {
        private readonly SwitchButtonViewModel _button;

        public SelfControlInputViewModel()
        {
            // Stays empty until Update sets the title from the results.
            DisplayName = null;
            // In each row, the first lambda gives the title and the second returns true when that
            // input's result equals ETestResultEnum.SF. The order of activation is the order of
            // the rows.
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_VOR_INPUT_0PItemProxyType().Title, i => i.InputResults.ILS_VOR_INPUT_0P == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_VOR_INPUT_1PItemProxyType().Title, i => i.InputResults.ILS_VOR_INPUT_1P == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_VOR_INPUT_2PItemProxyType().Title, i => i.InputResults.ILS_VOR_INPUT_2P == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_VOR_INPUT_3PItemProxyType().Title, i => i.InputResults.ILS_VOR_INPUT_3P == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_VOR_INPUT_4PItemProxyType().Title, i => i.InputResults.ILS_VOR_INPUT_4P == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_VOR_INPUT_5PItemProxyType().Title, i => i.InputResults.ILS_VOR_INPUT_5P == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_VOR_INPUT_6PItemProxyType().Title, i => i.InputResults.ILS_VOR_INPUT_6P == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_VOR_INPUT_7PItemProxyType().Title, i => i.InputResults.ILS_VOR_INPUT_7P == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_VOR_INPUT_PCH_ONItemProxyType().Title, i => i.InputResults.ILS_VOR_INPUT_PCH_ON == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_VOR_INPUT_SCHK_READYItemProxyType().Title, i => i.InputResults.ILS_VOR_INPUT_SCHK_READY == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_INPUT_POODGItemProxyType().Title, i => i.InputResults.ILS_INPUT_POODG == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_INPUT_POODKItemProxyType().Title, i => i.InputResults.ILS_INPUT_POODK == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_INPUT_PRODGItemProxyType().Title, i => i.InputResults.ILS_INPUT_PRODG == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_INPUT_PRODKItemProxyType().Title, i => i.InputResults.ILS_INPUT_PRODK == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.ILS_INPUT_SCHG_READYItemProxyType().Title, i => i.InputResults.ILS_INPUT_SCHG_READY == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.VOR_INPUT_400HzItemProxyType().Title, i => i.InputResults.VOR_INPUT_400Hz == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.VOR_INPUT_1300HzItemProxyType().Title, i => i.InputResults.VOR_INPUT_1300Hz == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.VOR_INPUT_3000HzItemProxyType().Title, i => i.InputResults.VOR_INPUT_3000Hz == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.VOR_INPUT_AFU_CORRECTItemProxyType().Title, i => i.InputResults.VOR_INPUT_AFU_CORRECT == ETestResultEnum.SF));
            ActivateItem(new ValueWithStateViewModel<STestResults>(a => a.InputResults.VOR_INPUT_ARUM_READYItemProxyType().Title, i => i.InputResults.VOR_INPUT_ARUM_READY == ETestResultEnum.SF));
            // The button is activated after all the rows, so it is the last item.
            _button = new SwitchButtonViewModel{DisplayName = null};
            _button.Button.DisplayName = "Запуск";
            _button.Button.OnClick.Subscribe(_ =>
                {
                    // Disabling the button blocks repeated starts while a run is in progress.
                    // SelfControlViewModel handles the bubbled event and always tunnels
                    // SelfControlCompleteEvent back, which re-enables the button through Hanlde.
                    _button.Button.IsEnabled = false;
                    this.Buble(new StartSelfControlEvent());
                });
            ActivateItem(_button);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // With width 3 the view becomes 3 * 100 - 10 = 290 units wide.
            UpdateWidth(3);
        }

        private void UpdateWidth(int width)
        {
            // Nothing happens if the view is not yet attached or is of another type.
            if (GetView() is SelfControlInputView view)
            {
                view.Width = width * 100 - 10;
            }
        }

        public void Update(STestResults value)
        {
            DisplayName = value.InputResultsItemProxyType().Title;
            // Items that do not implement IUpdatable<STestResults> become null in the cast and are
            // dropped by IgnoreNulls.
            foreach (var item in Items.Select(a => a as IUpdatable<STestResults>).IgnoreNulls())
            {
                item.Update(value);
            }
        }

        public void WriteChanges(STestResults value)
        {
        }

    /// <summary>
    /// Runs when the completion event is tunneled down, whether the run succeeded or failed.
    /// </summary>
    public void Hanlde(SelfControlCompleteEvent message) => _button.Button.IsEnabled = true;

    public void SetToUnknown()
    {
        // Only items that cast to ValueWithStateViewModel are reset. Other items, such as the
        // button group, keep their state.
        foreach (var item in Items.Select(a => a as ValueWithStateViewModel).IgnoreNulls())
        {
            // Each row gets a gray help icon, and both its icon label and its value read
            // "Неизвестно".
            item.Icon.IconBrush = Brushes.Gray;
            item.Icon.IconName = "help_circle_outline";
            item.Icon.DisplayName = "Неизвестно";
            item.Value = "Неизвестно";
        }
    }
}
}
