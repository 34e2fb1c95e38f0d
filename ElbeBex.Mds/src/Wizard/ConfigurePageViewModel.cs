/*
 * Builds the configuration page from a script list, an info area with dependency and configuration
 * widgets, and a report folder picker. Selecting a script shows or hides the info area, and each
 * non-null selection is fed to the info view. The folder button opens a dialog and copies the
 * chosen path into both the text box and SaveDirectory.
 */
using System;
using System.Reactive.Linq;
using Caliburn.Micro;
using ElbeBex.View;

namespace ElbeBex.Mds.Wizard
{
    /// <summary>
    /// Страница с настройкой параметров
    /// </summary>
    public class ConfigurePageViewModel : PageBaseViewModel
    {
        private readonly ScriptListViewModel _list;
        private readonly ScriptInfoViewModel _info;
        private IScriptViewModel _lastScript;

        public ConfigurePageViewModel()
        {
            _list = new ScriptListViewModel { ViewContext = "Configure" };
            _info = new ScriptInfoViewModel(new IScriptDetailViewModel[] { new DependDetailViewModel(),  new ScriptConfWidgetViewModel() });
            ActivateItem(_list);
            ActivateItem(_info);
            DisplayName = "Список тестов";
            // A null selection hides the info area but is filtered out before Update, so the info
            // view keeps the last script. The subscription ends when Cancel fires.
            _list.OnSelectionChanged
                .Do(a => { IsViewInfo = a != null; })
                .Where(a => a != null)
                .Do(a => { _lastScript = a; })
                .Subscribe(a => { _info.Update(a); }, Cancel);
            IsViewInfo = false;

            // The report folder starts as the user's Personal (documents) folder.
            SaveDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            DirectoryName = new TextBoxViewModel{DisplayName = "Каталог отчета", Value = SaveDirectory, IsEnabled = true};
            ActivateItem(DirectoryName);
            SetDirectoryName = new ButtonWithIconViewModel { DisplayName = "Указать каталог", IconName = "folder_open", IsEnabled = true };
            ActivateItem(SetDirectoryName);
            SetDirectoryName.OnClick.Subscribe(_ =>
            {
                var folder = IoC.Get<IWindowManager>().ShowSelectFolderDialog("Сохранить отчет", SaveDirectory);
                // An empty or null result from the dialog leaves the current text in place.
                // SaveDirectory is then set from the text box either way.
                DirectoryName.Value = string.IsNullOrEmpty(folder) ? DirectoryName.Value : folder;
                SaveDirectory = DirectoryName.Value;
            }, Cancel);
        }

        #region List
        /// <summary>
        /// Получает модель представления списка сценариев тестирования
        /// </summary>
        /// <returns>модель представления списка сценариев тестирования</returns>
        public override ScriptListViewModel List => _list;
        #endregion

        #region Info
        /// <summary>
        /// Получает модель представления, показывающего дополнительные описания теста
        /// </summary>
        /// <returns>модель представления, показывающего дополнительные описания теста</returns>
        public override ScriptInfoViewModel Info => _info;
        #endregion

        public override void Update(System.Collections.Generic.IEnumerable<IScriptViewModel> scripts)
        {
            // Passes all given scripts to the list without filtering.
            _list.Update(scripts);
        }

        public ButtonWithIconViewModel SetDirectoryName { get; }
        public TextBoxViewModel DirectoryName { get; }
    }
}
