/*
 * Keeps a summary panel in step with one chosen script: its availability, its result, and whether
 * that result is known. Update first drops every subscription held for the previous script and
 * copies the current values from the new one. It then subscribes to three event streams of the
 * underlying script, so later resets, result changes and availability changes flow into the bound
 * properties. The subscription list is the only state shared between Update, RemoveSubscriptions
 * and Dispose. Each property raises a change notification only when its value really changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using Caliburn.Micro;

namespace ElbeBex.Mds.Wizard
{
    /// <summary>
    /// Модель представления, показывающего основную информацию о выбранном тесте
    /// </summary>
    [Export(typeof(IScriptInfoPanel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CommonPanelViewModel : Screen, IScriptInfoPanel
    {
        private IScriptViewModel _script;
        private bool _isNotAvailable;
        private ScriptResult _result;
        private bool _isResultKnown;

        // -------------------------- PROPERTIES --------------------------

        public int OrderNumber { get; } = -1;

        #region Selected script
        /// <summary>
        /// Выбранный на данный момент скрипт
        /// </summary>
        /// <returns>Выполняемый скрипт</returns>
        public IScriptViewModel Script
        {
            get => _script;
            set
            {
                // The static Equals tolerates null on either side, so setting null twice raises no
                // second notification.
                if (Equals(value, _script)) return;
                _script = value;
                NotifyOfPropertyChange(() => Script);
            }
        }
        #endregion

        #region IsNotAvailable
        /// <summary>
        /// Недоступность скрипта
        /// </summary>
        /// <returns>true - скрипт недоступен, false - скрипт доступен</returns>
        public bool IsNotAvailable
        {
            get => _isNotAvailable;
            set
            {
                if (value == _isNotAvailable) return;
                _isNotAvailable = value;
                NotifyOfPropertyChange(() => IsNotAvailable);
            }
        }
        #endregion

        #region Result
        /// <summary>
        /// Результат выполнения скрипта
        /// </summary>
        /// <returns>Результат выполнения скрипта</returns>
        public ScriptResult Result
        {
            get => _result;
            set
            {
                if (value == _result) return;
                _result = value;
                NotifyOfPropertyChange(() => Result);
            }
        }
        #endregion

        #region IsResultKnown
        /// <summary>
        /// True once a result other than ScriptResult.Unknown has been reported; a reset clears
        /// this flag but leaves Result untouched.
        /// </summary>
        public bool IsResultKnown
        {
            get => _isResultKnown;
            set
            {
                if (value == _isResultKnown) return;
                _isResultKnown = value;
                NotifyOfPropertyChange(() => IsResultKnown);
            }
        }
        #endregion

        // -------------------------- FIELDS --------------------------

        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        // -------------------------- CONSTRUCTORS --------------------------

        public CommonPanelViewModel()
        {
            DisplayName = "Описание теста";
        }

        // -------------------------- METHODS --------------------------

        public void Update(IScriptViewModel script)
        {
            // Disposing the old subscriptions first keeps events from the previously shown script
            // from overwriting the values set below.
            RemoveSubscriptions();
            Script = script;
            // Expects a non-null script, because its members are read directly.
            IsNotAvailable = !Script.IsAvailable;
            Result = script.Result;
            IsResultKnown = Result != ScriptResult.Unknown;
            _subscriptions.Add(Script.Script.OnScriptReset.Subscribe(_ => IsResultKnown = false));
            _subscriptions.Add(Script.Script.OnScriptResultChanged.Subscribe(a => { Result = a; IsResultKnown = a != ScriptResult.Unknown; }));
            // Only Availability status events pass the filter, and their boolean is inverted, so a
            // value of true makes IsNotAvailable false.
            _subscriptions.Add(Script.Script.OnScriptStatusChanged
                .Where(status => status.Type == StatusType.Availability)
                .Select(status => status.Value)
                .Subscribe(a => IsNotAvailable = !a));
        }

        private void RemoveSubscriptions()
        {
            // The null-conditional call lets null entries pass without failing. Clearing
            // afterwards means a later call, such as Dispose after Update, does not dispose the
            // same subscriptions twice.
            _subscriptions.ForEach(a => { a?.Dispose(); });
            _subscriptions.Clear();
        }

        public void Dispose()
        {
            RemoveSubscriptions();
        }
    }
}
