/*
 * Binds the combo box to a model of type T. Update reads a title and an integer key and selects
 * the item whose Tag equals that key. WriteChanges passes the selected Tag back through the
 * optional setter.
 */
using System;
using System.Linq;

namespace ElbeBex.Mds
{
    public class ComboBoxViewModel<T> : ComboBoxViewModel, IUpdatable<T> 
    {
        private readonly Func<T, string> _title;
        private readonly Func<T, int> _getter;
        private readonly Action<int, T> _setter;

        public ComboBoxViewModel(Func<T, string> title, Func<T, int> getter, Action<int , T> setter = null)
        {
            _title = title;
            _getter = getter;
            _setter = setter;
        }

        public void Update(T value)
        {
            DisplayName = _title(value);
            var itemTag = _getter(value);
            // The guard flag keeps OnSelected quiet while loading from the model; when no Tag
            // matches, the selection becomes null.
            IsInternalChange = true;
            SelectedItem = Items.FirstOrDefault(a => (int)a.Tag == itemTag);
            IsInternalChange = false;
        }

        public void WriteChanges(T value)
        {
            if (SelectedItem?.Tag != null)
            {
                _setter?.Invoke((int)SelectedItem?.Tag, value);
            }
        }
    }
}
