/*
 * Classifier command line: compiles a Python expression over two arguments, ref and pkt, into a
 * Func<dynamic, dynamic, bool> and publishes it through OnClassifierChanged. Each successful or
 * blank execution pushes a wrapper that returns false when there is no delegate, when an error is
 * pending, or when the call throws. The same file defines the routed commands that the base class
 * binds to Enter and F1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Tormeno.Net;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using ElbeBex.Core.Extentions;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.PacketViewer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ClassifierCmdLineViewModel : BaseCmdLineViewModel<Func<dynamic, dynamic, bool>>
	{
        private Func<dynamic, dynamic, bool> _expression;
		private readonly Subject<Func<dynamic, dynamic, bool>> _onClassifierChnaged = new Subject<Func<dynamic, dynamic, bool>>();

        [ImportingConstructor]
        public ClassifierCmdLineViewModel(IWindowManager windowManager)
            : base(windowManager)
        {
            // The default classifiers seed the history, and the first one becomes the current text
            // and runs through the SelectedExpression setter. If the list is empty, FirstOrDefault
            // gives null and the blank path clears the classifier.
            ExpressionSourceHistory.AddRange(PacketTraceInfo.defaultClassifiers);
            SelectedExpression = PacketTraceInfo.defaultClassifiers.FirstOrDefault();
            ExecuteExpression();
        }

        protected override string GetExpressionTemplate()
        {
            // The typed text becomes the body of the return statement: for the input True the
            // script is def classifier(ref,pkt): return True.
            return "import clr\ndef classifier(ref,pkt):\n\treturn {0}";
        }

        protected override string GetExpressionFuncName()
        {
            return "classifier";
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
        }

        protected override void UpdateExpresiion(Func<dynamic, dynamic, bool> expression)
        {
            _expression = expression;
			// Subscribers get the exception-safe wrapper, not the raw delegate. Because the
			// wrapper reads _expression on each call, the published instance always follows the
			// latest compiled expression.
			_onClassifierChnaged.OnNext(ExceptionSafeFitler);
		}

        protected override string GetHelpString()
        {
            return PacketTraceInfo.helpClassifier();
        }

        protected override string GetHelpTitleString()
        {
            return "Список свойств";
        }

        private bool ExceptionSafeFitler(dynamic a, dynamic b)
        {
            // Returning false treats a missing or broken classifier as no match. A runtime
            // exception is stored in Error, so later calls return false until an execution
            // succeeds and clears it.
            if (_expression == null) return false;
            if (!string.IsNullOrWhiteSpace(Error)) return false;
            try
            {
				return _expression(a, b);
            }
            catch (Exception e)
            {
	            Error = ExceptionHelper.FormatException(e);
            }
            return false;
        }

        public Func<dynamic, dynamic, bool> CurrentClassifier
        {
            // The unwrapped delegate: callers that use it directly get no exception handling.
            get { return _expression; }
        }

        public IObservable<Func<dynamic, dynamic, bool>> OnClassifierChanged => _onClassifierChnaged;
	}

    public static class CmdLineCommands
    {
        public static readonly RoutedUICommand ExecuteCommand;
        public static readonly RoutedUICommand HelpCommand;

        static CmdLineCommands()
        {
            // Both commands start with empty gesture collections; Return then triggers Execute and
            // F1 triggers Help.
            ExecuteCommand = new RoutedUICommand("Execute", "Execute", typeof(CmdLineCommands), new InputGestureCollection());
            HelpCommand = new RoutedUICommand("Help", "Help", typeof(CmdLineCommands), new InputGestureCollection());
			ExecuteCommand.InputGestures.Add(new KeyGesture(Key.Return));
            ExecuteCommand.InputGestures.Add(new KeyGesture(Key.Return));
            HelpCommand.InputGestures.Add(new KeyGesture(Key.F1));
        }
    }
}
