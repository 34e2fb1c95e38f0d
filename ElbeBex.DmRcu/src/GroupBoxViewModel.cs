/*
 * Conductor that keeps all its child screens active and adds a visibility flag, which raises a
 * change notification only on a real change. In design mode it fills itself with ten sample
 * ValueWithStateViewModel items, named with a localized prefix followed by 1 to 10, so the
 * designer shows a populated group.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Caliburn.Micro;
using CommonKit;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    public class GroupBoxViewModel : ConductorAllActiveWithEvents<Screen>
    {
        private bool _isVisible = true;

        public GroupBoxViewModel()
        {
            if (Execute.InDesignMode)
            {
                DisplayName = "Группа значений";
                Items.AddRange(Enumerable.Range(1, 10).Select(a=>new  ValueWithStateViewModel { DisplayName = DmsRS.GroupBoxViewModel_GroupBoxViewModel_Value + a}));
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

        public override object GetView(object context = null)
        {
            return null;
        }
    }
}
