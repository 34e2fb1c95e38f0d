/*
 * Shows the dependencies of the chosen script as a list of script view models. The widget is
 * visible only when the script has at least one dependency. Update recomputes visibility and
 * rebuilds the items from scratch on every call.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;

namespace ElbeBex.Mds.Wizard
{
    /// <summary>
    /// Модель представления списка зависимостей теста
    /// </summary>
    [Export(typeof(IScriptDetailViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DependDetailViewModel : WidgetViewModel, IScriptDetailViewModel
    {
        // -------------------------- FIELDS --------------------------

        private string _description;

        // -------------------------- CONSTRUCTORS --------------------------

        [ImportingConstructor]
        public DependDetailViewModel()
        {
            // Shares the OptionalEquipment group and order number 0 with the generator widget, so
            // their relative position in the details panel follows import order.
            DetailGroup = ScriptDetailGroup.OptionalEquipment;
            OrderNumber = 0;
            Icon = "";
            DisplayName = "Зависимости";
        }

        // -------------------------- PROPERTIES --------------------------

        public ScriptDetailGroup DetailGroup { get; }

        public int OrderNumber { get; }

        #region Icon
        public object Icon { get; }
        #endregion

        #region Description
        public string Description
        {
            get => _description;
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }
        #endregion

        // -------------------------- METHODS --------------------------

        public void Update(IScript script)
        {
            IsVisible = CheckScript(script);
            // Items are cleared before adding, so dependencies of an earlier script never remain.
            // An empty dependency list leaves the list empty and the widget hidden.
            Items.Clear();
            Items.AddRange(script.Dependencies.Select(a => new ScriptViewModel(a)));
        }

        private bool CheckScript(IScript script)
        {
            return script.Dependencies.Any();
        }
    }
}
