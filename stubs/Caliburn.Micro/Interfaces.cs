// Stand-in for Caliburn.Micro 3 (core), written for the ElbeBex parts: the screen, conductor and
// notification contracts they implement or call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Caliburn.Micro
{
    public interface INotifyPropertyChangedEx : INotifyPropertyChanged
    {
        bool IsNotifying { get; set; }
        void NotifyOfPropertyChange(string propertyName);
        void Refresh();
    }

    public interface IHaveDisplayName
    {
        string DisplayName { get; set; }
    }

    public interface IActivate
    {
        bool IsActive { get; }
        void Activate();
        event EventHandler<ActivationEventArgs> Activated;
    }

    public interface IDeactivate
    {
        void Deactivate(bool close);
        event EventHandler<DeactivationEventArgs> Deactivated;
    }

    public interface IClose
    {
        void TryClose(bool? dialogResult = null);
    }

    public interface IGuardClose : IClose
    {
        void CanClose(Action<bool> callback);
    }

    public interface IScreen : IHaveDisplayName, IActivate, IDeactivate, IGuardClose, INotifyPropertyChangedEx
    {
    }

    public interface IChild
    {
        object Parent { get; set; }
    }

    public interface IParent
    {
        IEnumerable GetChildren();
    }

    public interface IViewAware
    {
        void AttachView(object view, object context = null);
        object GetView(object context = null);
        event EventHandler<ViewAttachedEventArgs> ViewAttached;
    }

    public interface IConductor : IParent, INotifyPropertyChangedEx
    {
        void ActivateItem(object item);
        void DeactivateItem(object item, bool close);
        event EventHandler<ActivationProcessedEventArgs> ActivationProcessed;
    }

    public interface IObservableCollection<T> : IList<T>, INotifyPropertyChangedEx, INotifyCollectionChanged
    {
        void AddRange(IEnumerable<T> items);
        void RemoveRange(IEnumerable<T> items);
    }

    public class ActivationEventArgs : EventArgs
    {
        public bool WasInitialized { get; set; }
    }

    public class DeactivationEventArgs : EventArgs
    {
        public bool WasClosed { get; set; }
    }

    public class ActivationProcessedEventArgs : EventArgs
    {
        public object Item { get; set; }
        public bool Success { get; set; }
    }

    public class ViewAttachedEventArgs : EventArgs
    {
        public object View { get; set; }
        public object Context { get; set; }
    }
}
