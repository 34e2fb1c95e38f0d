using System;
using System.Collections.Generic;
using System.Windows.Input;
using Caliburn.Micro;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
    /// <summary>
    /// A command that runs an action; CanExecute follows a condition, re-read when
    /// RaiseCanExecuteChanged is called.
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public ActionCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => _execute();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The operator dialog shown when the tool opens: the operator's name, which the report
    /// carries (PrintConfig.UserName).
    /// </summary>
    public class UserConfigViewModel : Screen
    {
        private string _path;

        public UserConfigViewModel()
        {
            DisplayName = "Оператор";
            Commit = new ActionCommand(() => TryClose(true), () => !string.IsNullOrWhiteSpace(Path));
            Cancel = new ActionCommand(() => TryClose(false));
        }

        /// <summary>The caption of the field.</summary>
        public string Contents => "Фамилия оператора";

        /// <summary>The operator's name as typed.</summary>
        public string Path
        {
            get { return _path; }
            set
            {
                if (value == _path) return;
                _path = value;
                NotifyOfPropertyChange(() => Path);
                ((ActionCommand)Commit).RaiseCanExecuteChanged();
            }
        }

        public ICommand Commit { get; }

        public ICommand Cancel { get; }

        public void LoadFrom(PrintConfig config)
        {
            Path = config.UserName;
        }

        public void SaveTo(PrintConfig config)
        {
            config.UserName = Path?.Trim();
        }
    }

    /// <summary>
    /// The dialog before a run: the serial number of the receiver unit under test, shown with the
    /// equipment's numbers the report carries.
    /// </summary>
    public class SNConfigViewModel : Conductor<TextBoxViewModel>
    {
        private readonly TextBoxViewModel _rruSN = new TextBoxViewModel { DisplayName = "Заводской номер блока" };
        private PrintConfig _config;

        public SNConfigViewModel()
        {
            DisplayName = "Номера оборудования";
            Commit = new ActionCommand(() => TryClose(true), () => CanCommit);
            _rruSN.OnChanged.Subscribe(_ =>
            {
                NotifyOfPropertyChange(() => CanCommit);
                ((ActionCommand)Commit).RaiseCanExecuteChanged();
            });
            ActivateItem(_rruSN);
        }

        public bool CanCommit => !string.IsNullOrWhiteSpace(_rruSN.Value);

        public ICommand Commit { get; }

        /// <summary>The numbers of the equipment: ASCD, generator, oscilloscope and the unit.</summary>
        public IEnumerable<string> SerialNumbers => _config == null
            ? new string[0]
            : new[] { _config.AscdId, _config.GeneratorId, _config.OscilloscopeModel, _config.OscilloscopeId, _rruSN.Value };

        public void LoadFrom(PrintConfig config)
        {
            _config = config;
            _rruSN.Value = config.RruSN;
            NotifyOfPropertyChange(() => SerialNumbers);
        }

        public void SaveTo(PrintConfig config)
        {
            config.RruSN = _rruSN.Value?.Trim();
        }
    }
}
