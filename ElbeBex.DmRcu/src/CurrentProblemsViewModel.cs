/*
 * Keeps a newest-first list of current problems fed through IObserver.OnNext. Selecting a problem
 * bubbles a GoToObjectByName event carrying that problem's owner name. Each incoming problem
 * replaces its earlier entry, and problems that are not relevant or whose status is OK are dropped
 * from the list instead.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Net.Services.DmV4;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    public class CurrentProblemsViewModel : ScreenWithEvents,
        IObserver<IProblem>
    {
        private IProblem _selectedItem;
        private readonly BindableCollection<IProblem> _items = new BindableCollection<IProblem>();

        public CurrentProblemsViewModel()
        {
            DisplayName = "Проблемы";
        }

        public IProblem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(value, _selectedItem)) return;
                _selectedItem = value;

                if (_selectedItem != null)
                    Buble(new GoToObjectByName(_selectedItem.OwnerName));

                NotifyOfPropertyChange(() => SelectedItem);
            }
        }

        public void RemoveSelection()
        {
            if (SelectedItem == null)
                return;

            // Clears the selection without bubbling a navigation event, unlike assigning a value
            // through SelectedItem.
            _selectedItem = null;
            NotifyOfPropertyChange(() => SelectedItem);
        }

        public IObservableCollection<IProblem> Items => _items;

        #region IObserver<IProblem>

        public void OnNext(IProblem value)
        {
            // Removing first means a repeated problem is never listed twice and an updated one
            // moves to the top.
            _items.Remove(value);

            // The stale entry is already gone here, so an OK or irrelevant update removes the
            // problem outright.
            if (value.IsNotRelevant || value.Status == Dm734Status.OK)
                return;

            _items.Insert(0, value);
        }

        public void OnError(Exception error)
        {
            
        }

        public void OnCompleted()
        {
            
        }

        #endregion
    }
}
