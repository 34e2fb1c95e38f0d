/*
 * One checkable tag value in a tag filter list, with a bindable label and check state.
 */
using Caliburn.Micro;

namespace ElbeBex.TraceViewer
{
    public class TagsFilterItemViewModel : PropertyChangedBase, IHaveDisplayName
    {
        private bool _isChecked;

        private string _displayName;

        public TagsFilterItemViewModel(string name)
        {
            // New tags start checked, so a value seen for the first time stays visible until the
            // user unchecks it.
            IsChecked = true;
            DisplayName = name;
            Name = name;
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value == _displayName) return;
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        /// <summary>
        /// Name is fixed at construction and is the value GenerateFilter matches on, so changing
        /// DisplayName does not change what is filtered.
        /// </summary>
        public string Name { get; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked) return;
                _isChecked = value;
                NotifyOfPropertyChange(() => IsChecked);
            }
        }
    }
}
