/*
 * Widget that shows the configuration screen of the current script, and is visible only when that
 * script needs configuration. Update swaps ConfigViewModel for the view to bind.
 */
using Caliburn.Micro;
using ElbeBex.View;
using ElbeBex.Core;  

namespace ElbeBex.Mds.Wizard
{
    public class ScriptConfWidgetViewModel : WidgetViewModel, IScriptDetailViewModel
    {
        public ScriptDetailGroup DetailGroup { get; }
        public object Icon { get; }
        public string Description { get; }
        public int OrderNumber { get; }
        private IScreen _configViewModel;

        public ScriptConfWidgetViewModel()
        {
            DetailGroup = ScriptDetailGroup.OptionalEquipment;
            OrderNumber = 0;
            Width = 5;
            Icon = "";
            DisplayName = "Конфигурация";
        }

        public void Update(IScript script)
        {
            // Items are cleared and visibility is recomputed on every call, so nothing from the
            // previous script remains.
            Items.Clear();
            IsVisible = CheckScript(script);
            // A hidden widget gets null, so the view drops the previous script's configuration
            // screen.
            ConfigViewModel = IsVisible ? script.GetConfigureViewModel() : null;
        }

        private bool CheckScript(IScript script)
        {
            return script.IsNeedConfiguration;
        }

        public IScreen ConfigViewModel
        {
            get { return _configViewModel; }
            set
            {
                if (Equals(value, _configViewModel)) return;
                _configViewModel = value;
                NotifyOfPropertyChange(() => ConfigViewModel);
            }
        }
    }

    /// <summary>
    /// Empty message that ScriptListViewModel bubbles after selections change.
    /// </summary>
    public class TotalTimeChanged
    {
    }
}
