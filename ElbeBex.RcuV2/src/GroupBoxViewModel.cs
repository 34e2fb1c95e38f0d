/*
 * Holds a group of child screens that are all active at once under one display name, plus a
 * visibility flag. In the designer it fills itself with ten sample values so the layout can be
 * previewed.
 */
using System.Linq;
using Caliburn.Micro;

namespace ElbeBex.RcuV2
{
    public class GroupBoxViewModel : Conductor<Screen>.Collection.AllActive
    {
        private bool _isVisible = true;

        public GroupBoxViewModel()
        {
            if (Execute.InDesignMode)
            {
                DisplayName = RS.GroupBoxViewModel_Value_Group;
                Items.AddRange(Enumerable.Range(1, 10)
                    .Select(c => new ValueWithStateViewModel() {DisplayName = RS.GroupBoxViewModel_Value__ + c}));
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }
    }
}
