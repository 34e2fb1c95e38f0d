/*
 * Shows and optionally saves oscilloscope waveforms for a script that needs an oscilloscope.
 * Update resets the per-script picture counter, remembers the script name and subscribes this
 * object as an observer of the script. Each waveform that arrives through OnNext is either written
 * to a JPEG file in the chosen folder on a separate task or drawn on the chart. The save checkbox
 * enables or disables the folder text box and button, and InitDirectory sets the folder before a
 * run.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using ElbeBex.Mds.Drivers;
using ElbeBex.View;

namespace ElbeBex.Mds.Wizard
{
    /// <summary>
    /// Модель представления состояния осциллографа
    /// </summary>
    [Export(typeof(IScriptDetailViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OscilloscopeDetailViewModel : WidgetViewModel, IScriptDetailViewModel, IObserver<DeviceWaveFormDataArgs>
    {
        // -------------------------- FIELDS --------------------------

        private string _description;
        private IDisposable _lastSubscription;
        private readonly string _subFolder = $"{System.IO.Path.DirectorySeparatorChar}ASCD{System.IO.Path.DirectorySeparatorChar}OscilloscopeScreen";
        /// <summary>
        /// Name and counter used to build file names for waveforms without a tag; Update resets
        /// both.
        /// </summary>
        private string _scriptName = "Test";
        private int _screenNumber = 1;
        

        [ImportingConstructor]
        public OscilloscopeDetailViewModel()
        {
            DetailGroup = ScriptDetailGroup.OptionalEquipment;
            OrderNumber = 1;
            Width = 6;
            Icon = "";
            DisplayName = "Осциллограф";
            Chart = new ChartViewModel();
            // The folder controls start disabled even though saving starts on; their enabled state
            // changes only through the OnChecked events handled below.
            IsSaveToFile = new CheckBoxViewModel {DisplayName = "Сохранять снимки", IsChecked = true, IsEnabled = true};
            DirectoryName = new TextBoxViewModel {DisplayName = "Каталог", Value = "", IsEnabled = false};
            SetDirectoryName = new ButtonWithIconViewModel {DisplayName = "Указать каталог", IconName = "folder_open", IsEnabled = false};
            ActivateItem(Chart);
            ActivateItem(IsSaveToFile);
            ActivateItem(DirectoryName);
            ActivateItem(SetDirectoryName);
            IsSaveToFile.OnChecked.Subscribe(a => { DirectoryName.IsEnabled = SetDirectoryName.IsEnabled = a; },Cancel);
            SetDirectoryName.OnClick.Subscribe(_ =>
            {
                var folder = IoC.Get<IWindowManager>().ShowSelectFolderDialog("Выбор каталога", DirectoryName.Value);
                // An empty or null folder from the dialog keeps the current path.
                DirectoryName.Value = string.IsNullOrEmpty(folder) ? DirectoryName.Value : folder;
            }, Cancel);
        }

        public void InitDirectory(string directory)
        {
            DirectoryName.Value = directory;
        }

        // -------------------------- PROPERTIES --------------------------

        #region Chart
        /// <summary>
        /// Получает модель представления экрана осциллографа
        /// </summary>
        /// <returns>модель представления экрана осциллографа</returns>
        public ChartViewModel Chart { get; }
        #endregion

        #region SetDirectoryName
        public ButtonWithIconViewModel SetDirectoryName { get; }
        #endregion

        #region DirectoryName
        public TextBoxViewModel DirectoryName { get; }
        #endregion

        #region IsSaveToFile
        public CheckBoxViewModel IsSaveToFile { get; }
        #endregion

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
            _lastSubscription?.Dispose();
            _scriptName = script.Name;
            // Picture numbering restarts at 1 for each newly shown script.
            _screenNumber = 1;
            IsVisible = CheckScript(script);
            if (IsVisible)
            {
                _lastSubscription = script.Subscribe(this);
            }
        }

        private bool CheckScript(IScript script)
        {
            return script.IsNeedOscilloscope;
        }

        public override void Dispose()
        {
            _lastSubscription?.Dispose();
            base.Dispose();
        }

        public void OnNext(DeviceWaveFormDataArgs value)
        {
            var subFolder = DirectoryName.Value;
            var folder = $"{subFolder}{System.IO.Path.DirectorySeparatorChar}";
            // A tagged waveform is named after its tag. Otherwise the script name and a running
            // number are used, so the third untagged waveform of script Test gives Test_3.jpg. The
            // counter advances even when saving is off.
            var fileInfo = !string.IsNullOrEmpty(value.Tag) ? $"{value.Tag}.jpg" : $"{_scriptName}_{_screenNumber++}.jpg";
            // With DirectoryName set to D:\Shots this gives D:\Shots\Test_3.jpg on Windows. An
            // empty folder gives a path that starts with the separator.
            var fileName = $"{folder}{fileInfo}";
            // When saving is on, the work runs on a separate task started with the Cancel token,
            // so OnNext does not wait for the file. UpdateCharts is called only when saving is
            // off.
            if (IsSaveToFile.IsChecked)
                Task.Factory.StartNew(() => Chart.SaveDataToJpegFile(value, fileName), Cancel);
            else
                Chart.UpdateCharts(value);
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}
