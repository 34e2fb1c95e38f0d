using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Drop-down with step buttons beside it: the buttons are reported through OnUpClick and
    /// OnDownClick, the choice through OnSelected; bound to a model of type T like
    /// ComboBoxViewModel&lt;T&gt;.
    /// </summary>
    public class ComboBoxWithUpDownViewModel<T> : ComboBoxViewModel, IUpdatable<T>
    {
        private readonly Subject<Unit> _onUpClick = new Subject<Unit>();
        private readonly Subject<Unit> _onDownClick = new Subject<Unit>();
        private readonly Func<T, string> _title;
        private readonly Func<T, int> _getter;
        private readonly Action<int, T> _setter;

        public ComboBoxWithUpDownViewModel(Func<T, string> title, Func<T, int> getter, Action<int, T> setter = null)
        {
            _title = title;
            _getter = getter;
            _setter = setter;
        }

        public IObservable<Unit> OnUpClick => _onUpClick;

        public IObservable<Unit> OnDownClick => _onDownClick;

        public void UpClick()
        {
            _onUpClick.OnNext(Unit.Default);
        }

        public void DownClick()
        {
            _onDownClick.OnNext(Unit.Default);
        }

        public void Update(T value)
        {
            DisplayName = _title(value);
            var itemTag = _getter(value);
            IsInternalChange = true;
            SelectedItem = Items.FirstOrDefault(a => (int)a.Tag == itemTag);
            IsInternalChange = false;
        }

        public void WriteChanges(T value)
        {
            if (SelectedItem?.Tag != null)
                _setter?.Invoke((int)SelectedItem.Tag, value);
        }
    }
}
