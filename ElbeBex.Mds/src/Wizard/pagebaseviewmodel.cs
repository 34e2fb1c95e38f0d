/*
 * Abstract base for a wizard page view model, which derived pages fill in with a script list, a
 * script info view model and an Update that takes script view models. It also holds a save
 * directory and two bindable flags whose setters raise a change notification only when the value
 * changes.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElbeBex.Mds.Wizard
{
    public abstract class PageBaseViewModel : WidgetViewModel
    {
        public abstract ScriptListViewModel List { get; }
        public abstract ScriptInfoViewModel Info { get; }
        public abstract void Update(IEnumerable<IScriptViewModel> scripts);
        public string SaveDirectory { get; set; }
        protected PageBaseViewModel() { }
        /// <summary>
        /// Completes at once without running anything, and pages that execute scripts override it.
        /// </summary>
        public virtual Task RunScripts(CancellationToken cancel) {return Task.FromResult(0);}
        private bool _isCurrentPage;
        private bool _isViewInfo;


        public bool IsCurrentPage
        {
            get { return _isCurrentPage; }
            set
            {
                if (value == _isCurrentPage) return;
                _isCurrentPage = value;
                NotifyOfPropertyChange(() => IsCurrentPage);
            }
        }

        public bool IsViewInfo
        {
            get { return _isViewInfo; }
            set
            {
                if (value == _isViewInfo) return;
                _isViewInfo = value;
                NotifyOfPropertyChange(() => IsViewInfo);
            }
        }
    }
}
