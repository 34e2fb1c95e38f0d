using System;
using System.Reactive;
using System.Reactive.Subjects;

namespace ElbeBex.Mds
{
    /// <summary>
    /// A group of controls with a close button; the press is reported through OnCloseClick and
    /// the owner decides what closing means.
    /// </summary>
    public class ControlsGroupWithClosingViewModel : ControlsGroupViewModel
    {
        private readonly Subject<Unit> _onCloseClick = new Subject<Unit>();

        public IObservable<Unit> OnCloseClick => _onCloseClick;

        public void CloseClick()
        {
            _onCloseClick.OnNext(Unit.Default);
        }
    }
}
