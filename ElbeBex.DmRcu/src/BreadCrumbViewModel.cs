/*
 * Screen whose BreadCrumbClick runs the action given to its constructor, doing nothing when that
 * action is null.
 */
using Caliburn.Micro;
using System;

namespace ElbeBex.DmRcu
{
    public class BreadCrumbViewModel : Screen
    {
        private readonly Action _callback;

        public BreadCrumbViewModel(Action callback)
        {
            _callback = callback;
        }

        public void BreadCrumbClick()
        {
            _callback?.Invoke();
        }
    }
}
