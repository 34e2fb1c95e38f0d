/*
 * Collects every imported script detail widget into one ordered list and places a log viewer
 * alongside them. Each newly chosen script is forwarded to all of the widgets. Update passes the
 * underlying script of the view model to each widget, and Dispose disposes each widget in turn.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using CommonKit;
using ElbeBex.View;

namespace ElbeBex.Mds.Wizard
{
    /// <summary>
    /// Модель представления подробностей выполняемого прибором тестирования
    /// </summary>
    [Export(typeof(IScriptInfoPanel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ScriptDetailsPanelViewModel : ScreenWithEvents, IScriptInfoPanel
    {
        // -------------------------- PROPERTIES --------------------------

        #region ScriptDetails
        /// <summary>
        /// Получает список описаний событий запускаемого скрипта
        /// </summary>
        /// <returns>список описаний событий запускаемого скрипта</returns>
        public BindableCollection<IScriptDetailViewModel> ScriptDetails { get; private set; }
        #endregion

        // -------------------------- PROPERTIES --------------------------

        #region LogViewer
        public LogViewerViewModel LogViewer { get; } = new LogViewerViewModel();
        #endregion

        public int OrderNumber { get; }

        // -------------------------- CONSTRUCTORS --------------------------

        [ImportingConstructor]
        public ScriptDetailsPanelViewModel([ImportMany] IEnumerable<IScriptDetailViewModel> details)
        {
            ScriptDetails = new BindableCollection<IScriptDetailViewModel>();
            // Widgets are sorted by DetailGroup and then by OrderNumber within a group. Ties keep
            // import order, since GroupBy and OrderBy preserve it. For example, the oscilloscope
            // widget (order 1) comes after the widgets of order 0 in the same group.
            ScriptDetails.AddRange(details.GroupBy(a => a.DetailGroup).OrderBy(a => a.Key).SelectMany(a => a.OrderBy(__ => __.OrderNumber)));
            DisplayName = "Подробности";
        }

        // -------------------------- METHODS --------------------------

        /// <inheritdoc />
        public void Update(IScriptViewModel script)
        {
            // A null script leaves every widget showing what it already had.
            if (script == null) return;
            ScriptDetails.ForEach(a => { a.Update(script.Script); });
        }

        /// <inheritdoc />
        public void Dispose()
        {
            ScriptDetails.ForEach(a => { a?.Dispose(); });
        }
    }
}
