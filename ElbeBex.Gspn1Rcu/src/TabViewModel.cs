/*
 * Tab conductor whose SelectedItem setter switches tabs by hand. The previous item is deactivated
 * without closing, so it stays in Items. The new item, when not null, is activated directly before
 * the change is announced.
 */
using Caliburn.Micro;

namespace ElbeBex.Gspn1Rcu
{
    public class TabViewModel : Conductor<IViewModelBase>.Collection.OneActive
    {
        private IViewModelBase _selectedItem;
        public IViewModelBase SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(value, _selectedItem)) return;

                if (_selectedItem != null)
                {
                    DeactivateItem(_selectedItem, false);
                }

                _selectedItem = value;

                if (value != null)
                {
                    value.Activate();   
                }

                NotifyOfPropertyChange(() => SelectedItem);
            }
        }
    }
}
