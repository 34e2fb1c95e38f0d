/*
 * A Caliburn.Micro screen for a table button that turns each Click call into a Unit on OnClick and
 * holds an icon name and brush for display. The icon setters notify only on a real change. Closing
 * the screen disposes the click subject.
 */
using System;
using System.Drawing;
using System.Linq.Expressions;
using System.Reactive.Subjects;
using System.Reactive;
using Caliburn.Micro;

namespace ElbeBex.Mds
{
    public class TableButtonViewModel : Screen
    {
        private readonly Subject<Unit> _onClick = new Subject<Unit>();
        public IObservable<Unit> OnClick => _onClick;

        public void Click()
        {
            _onClick.OnNext(Unit.Default);
        }

        private string _iconName;
        public string IconName
        {
            get => _iconName;
            set
            {
                if (value == _iconName)
                {
                    return;
                }

                _iconName = value;
                NotifyOfPropertyChange(() => IconName);
            }
        }

        private Brush _iconBrush;
        public Brush IconBrush
        {
            get => _iconBrush;
            set
            {
                // Object.Equals copes with null on either side and otherwise uses the brush's own
                // equality.
                if (Equals(value, _iconBrush))
                {
                    return;
                }

                _iconBrush = value;
                NotifyOfPropertyChange(() => IconBrush);
            }
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            
            if (close)
            {
                _onClick.Dispose();
            }
        }
    }
}
