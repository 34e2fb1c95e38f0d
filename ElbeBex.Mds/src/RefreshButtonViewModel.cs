/*
 * A button view model that adds an IsRefreshing flag for the view to bind to. Its constructor
 * clears DisplayName, so the button starts without a title.
 */
using System.Linq.Expressions;

namespace ElbeBex.Mds
{
    public class RefreshButtonViewModel : ButtonViewModel
    {
        private bool _isRefreshing;

        public RefreshButtonViewModel()
        {
            DisplayName = null;
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (value == _isRefreshing)
                {
                    return;
                }

                _isRefreshing = value;
                NotifyOfPropertyChange(() => IsRefreshing);
            }
        }
    }
}
