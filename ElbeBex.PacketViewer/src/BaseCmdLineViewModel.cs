/*
 * Turns a one-line Python expression typed by the user into a typed .NET delegate and hands it to
 * a subclass. ExecuteExpression puts the text into the subclass's template, runs it in a fresh
 * IronPython scope and reads the named function back as T. On success it clears Error, passes the
 * delegate to UpdateExpresiion and records the text in a bounded history; on failure it only sets
 * Error. The view gets Enter and F1 bindings for execute and help, and SaveSettings and
 * LoadSettings round-trip the current text and the history.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Caliburn.Micro;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using ElbeBex.Core.Extentions;

namespace ElbeBex.PacketViewer
{
	public abstract class BaseCmdLineViewModel<T> : Screen, IDataErrorInfo
    {
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Upper bound on history entries: once an Add leaves 21 entries, the oldest one, at index
        /// 0, is dropped.
        /// </summary>
        private const int HistoryLength = 20;
	    private readonly ScriptEngine _engine = Python.CreateEngine();
	    protected readonly ExceptionOperations ExceptionHelper;
        private string _expressionSource;
        private T _expression;
        private string _error;

	    protected abstract string GetExpressionTemplate();
        protected abstract string GetExpressionFuncName();
	    protected abstract void UpdateExpresiion(T expression);
	    protected abstract string GetHelpString();
	    protected abstract string GetHelpTitleString();

		protected BaseCmdLineViewModel(IWindowManager windowManager)
		{
			_windowManager = windowManager;
			ExpressionSourceHistory = new BindableCollection<string>();
			// Trimming reacts only to Add actions. It is deferred onto the UI thread so the
			// removal runs after the current Add notification rather than inside it, and the while
			// loop removes as many of the oldest entries as exceed the limit.
			ExpressionSourceHistory.CollectionChanged += (s, a) =>
			    {
			        if (a.Action == NotifyCollectionChangedAction.Add)
			            if (ExpressionSourceHistory.Count > HistoryLength)
			                Execute.BeginOnUIThread(() =>
			                    {
			                        while (ExpressionSourceHistory.Count > HistoryLength)
			                            ExpressionSourceHistory.RemoveAt(0);
			                    });
			    };
			// ExceptionOperations comes from the same engine that runs the scripts, so the
			// subclasses can format Python runtime errors in the same way.
			ExceptionHelper = _engine.GetService<ExceptionOperations>();
		}

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
            var element = view as FrameworkElement;
			if(element != null)
			{
                element.CommandBindings.Add(new CommandBinding(CmdLineCommands.ExecuteCommand, (s, a) => ExecuteExpression(), (s, a) => a.CanExecute = true));
				element.CommandBindings.Add(new CommandBinding(CmdLineCommands.HelpCommand, (s, a) => OpenHelp(), (s, a) => a.CanExecute = true));
			}
		}

        public void ExecuteExpression()
        {
            // Blank input is not an error: it clears Error and pushes default(T), a null delegate,
            // so subclasses fall back to their no-expression behaviour.
            if(string.IsNullOrWhiteSpace(ExpressionSource))
            {
                Error = null;
                _expression = default(T);
                UpdateExpresiion(_expression);
                return;
            }

            try
            {
				// A failure anywhere from formatting to reading the function back lands in the
				// catch. The catch sets Error but leaves the previous delegate in place and does
				// not add the text to history.
				var code = GetExpressionTemplate().FormatWith(ExpressionSource);
                var scope = _engine.CreateScope();
                var source = _engine.CreateScriptSourceFromString(code);
                source.Execute(scope);
	            // GetVariable converts the Python function to T, so a signature mismatch throws
	            // here and is reported the same way as a syntax error.
	            _expression = scope.GetVariable<T>(GetExpressionFuncName());
                Error = null;
                UpdateExpresiion(_expression);
                if(!ExpressionSourceHistory.Contains(ExpressionSource))
                    ExpressionSourceHistory.Add(ExpressionSource);
            }
            catch (System.Exception e)
            {
                Error = ExceptionHelper.FormatException(e);
            }
        }

        public void OpenHelp()
        {
            _windowManager.ShowWindow(new HelpMessageViewModel {Message = GetHelpString(), DisplayName = GetHelpTitleString()});
        }

        /// <summary>
        /// Every column reports the same Error, so any property validated through IDataErrorInfo
        /// shows the last script failure.
        /// </summary>
        public string this[string columnName] => Error;

        public string Error
        {
            get { return _error; }
            protected set
            {
                _error = value;
                // Raising the change for ExpressionSource rather than Error makes a binding on
                // ExpressionSource query the indexer again, which is how the error reaches the
                // input box.
                NotifyOfPropertyChange(() => ExpressionSource);
            }
        }

        public string ExpressionSource
        {
            get { return _expressionSource; }
            set
            {
                _expressionSource = value;
                NotifyOfPropertyChange(() => ExpressionSource);
            }
        }

        /// <summary>
        /// Write-only entry point for picking a history item: it replaces the text and runs it
        /// immediately.
        /// </summary>
        public string SelectedExpression
        {
            set
            {
                ExpressionSource = value;
                ExecuteExpression();
            }
        }

        public BindableCollection<string> ExpressionSourceHistory { get; private set; }

	    public CmdLineSettings SaveSettings()
	    {
		    return new CmdLineSettings() {Current = ExpressionSource, History = ExpressionSourceHistory.ToArray()};
	    }

	    public void LoadSettings(CmdLineSettings settings)
	    {
		    // History is appended to, not replaced. The loaded text is executed at once so the
		    // restored delegate takes effect.
		    ExpressionSourceHistory.AddRange(settings.History);
		    ExpressionSource = settings.Current;
		    ExecuteExpression();
	    }
	}
}
