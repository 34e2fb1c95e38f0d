using System;
using System.Reactive;
using System.Reactive.Subjects;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Drop-down with step buttons beside it: the buttons are reported through OnUpClick and
    /// OnDownClick, the choice through OnSelected; bound to a model of type T as
    /// ComboBoxViewModel&lt;T&gt; is.
    /// </summary>
    public class ComboBoxWithUpDownViewModel<T> : ComboBoxViewModel<T>
    {
        private readonly Subject<Unit> _onUpClick = new Subject<Unit>();
        private readonly Subject<Unit> _onDownClick = new Subject<Unit>();

        public ComboBoxWithUpDownViewModel(Func<T, string> title, Func<T, int> getter, Action<int, T> setter = null)
            : base(title, getter, setter)
        {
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
    }
}
