/*
 * Filter command line: compiles a Python expression over one argument, pkt, into a
 * Predicate<dynamic>. After each successful or blank execution it publishes an exception-safe
 * wrapper through OnFilterChanged. Unlike the classifier, this wrapper lets everything through
 * when there is no predicate, when an error is pending, or when the call throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Subjects;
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
    public class FilterCmdLineViewModel : BaseCmdLineViewModel<Predicate<dynamic>>
	{
        private Predicate<dynamic> _expression;
		private readonly Subject<Predicate<dynamic>> _onFilterChnaged = new Subject<Predicate<dynamic>>();

        [ImportingConstructor]
        public FilterCmdLineViewModel(IWindowManager windowManager)
            : base(windowManager)
        {
            ExpressionSourceHistory.AddRange(PacketTraceInfo.defaultFilters);
            SelectedExpression = PacketTraceInfo.defaultFilters.FirstOrDefault();
            ExecuteExpression();
        }

        protected override string GetExpressionTemplate()
        {
            // For the input True the script becomes def filter(pkt): return True, and the base
            // class reads it back under the name filter.
            return "import clr\ndef filter(pkt):\n\treturn {0}";
        }

        protected override string GetExpressionFuncName()
        {
            return "filter";
        }

        protected override void UpdateExpresiion(System.Predicate<dynamic> expression)
        {
            _expression = expression;
			// The wrapper reads _expression on every call, so one published instance follows each
			// later compiled predicate.
			_onFilterChnaged.OnNext(ExceptionSafeFitler);
		}

        protected override string GetHelpString()
        {
            return PacketTraceInfo.helpFilter();
        }

        protected override string GetHelpTitleString()
        {
            return "Список свойств";
        }

        private bool ExceptionSafeFitler(dynamic a)
        {
            // Returning true makes a missing or failing filter show all packets. A runtime
            // exception sets Error, and the pass-through lasts until a later execution succeeds.
            if (_expression == null) return true;
            if (!string.IsNullOrWhiteSpace(Error)) return true;
            try
            {
				return _expression(a);
            }
            catch(Exception e)
            {
	            Error = ExceptionHelper.FormatException(e);
            }
            return true;
        }

        public Predicate<dynamic> CurrentFilter
        {
            get { return _expression; }
        }

        public IObservable<Predicate<dynamic>> OnFilterChanged => _onFilterChnaged;
	}
}
